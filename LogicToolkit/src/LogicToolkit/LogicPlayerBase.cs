/*
 * Hosts a logic controller on a Unity component and drives its main graph through the component's
 * lifecycle. Play takes a controller from CreateController, binds its blackboard links to this
 * player and starts the main graph. Update, LateUpdate and FixedUpdate then forward to the graph
 * only while the state is Playing. Enabling and disabling the component resume and pause it, and
 * destruction stops the graph before releasing the controller. States move from Stopped to Playing
 * through Play, Playing to Paused through Pause, back through Resume, and to Stopped through Stop.
 */
using System.Diagnostics;
using Core;
using Internal;
using UnityEngine;
using UnityEngine.Serialization;

namespace LogicToolkit
{
    /// <summary>
    /// Base class for LogicPlayer components.
    /// </summary>
    public abstract class LogicPlayerBase : MonoBehaviour, IControllerHost, IGraphObject, IBlackboardHost, INodeFactory
    {
        /// <summary>
        /// Selects whether Awake or Start calls Play automatically. FormerlySerializedAs loads
        /// values saved under the earlier field name into this one.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_PlayOnAwake")]
        private AutoPlayMode _AutoPlayMode = AutoPlayMode.PlayOnAwake;
        [SerializeField]
        private ExecutionGuard _DebugSettings = new();

        /// <summary>
        /// The logic controller that this instance uses as the base.
        /// </summary>
        [IgnoreGenerator]
        public abstract LogicController LogicController { get; }
        private protected abstract LogicController CreateController();

        internal ExecutionGuard GetDebugSettings() => _DebugSettings;

        /// <summary>
        /// Returns the definitions from the LogicController property, or null when there is no
        /// controller.
        /// </summary>
        FunctionDefinitionMap INodeFactory.CreateNode() => LogicController?.GetEventDefinitions();

        private NodeGraph _MainGraph = null;
        private PlayState _PlayState = PlayState.Stopped;

        /// <summary>
        /// Returns the playing state of this instance.
        /// </summary>
        public PlayState PlayState => _PlayState;

        /// <summary>
        /// The controller currently set up for this player. Play compares it with
        /// CreateController's result so that getting the same instance again skips rebinding.
        /// </summary>
        private LogicController _CurrentLogicController;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _InStart = false;

        /// <summary>
        /// True only during the Play call made from Start.
        /// </summary>
        internal bool GetIsStartingPlay() => _InStart;

        /// <summary>
        /// Binds each blackboard data link to this player and assigns this player to the main graph
        /// before calling its ReleaseNodes. Does nothing without a current controller.
        /// </summary>
        private void SetupLogicController()
        {
            var logicController = _CurrentLogicController;
            if(logicController == null)
            {
                return;
            }

            var blackboardDataLink = logicController.BlackboardDataLink;

            for(var i = 0; i < blackboardDataLink.Count; i++)
            {
                var blackboardDataLinkReference = blackboardDataLink[i];
                blackboardDataLinkReference.Bind(this);
            }

            var mainGraph = logicController.MainGraph;
            mainGraph.Player = this;
            mainGraph.ReleaseNodes();
        }

        private void Awake()
        {
            if(_AutoPlayMode == AutoPlayMode.PlayOnAwake)
            {
                Play();
            }
        }

        private void Start()
        {
            if(_AutoPlayMode == AutoPlayMode.PlayOnStart)
            {
                _InStart = true;
                // The flag is cleared in finally so that an exception from Play cannot leave it
                // stuck at true.
                try
                {
                    Play();
                }
                finally
                {
                    _InStart = false;
                }
            }
        }

        private void Update()
        {
            // No graph ticks while paused or stopped, and the null check also covers the time
            // after Stop clears the graph.
            if(_MainGraph == null || _PlayState != PlayState.Playing)
            {
                return;
            }

            _MainGraph.RunUpdate();
        }

        private void LateUpdate()
        {
            if(_MainGraph == null || _PlayState != PlayState.Playing)
            {
                return;
            }

            _MainGraph.RunLateUpdate();
        }

        private void FixedUpdate()
        {
            if(_MainGraph == null || _PlayState != PlayState.Playing)
            {
                return;
            }

            _MainGraph.RunFixedUpdate();
        }

        private void OnEnable()
        {
            // Resume acts only on a paused graph, so enabling a component that never played does
            // nothing here, while a pause from OnDisable is undone on re-enable.
            Resume();
        }

        private void OnDisable()
        {
            Pause();
        }

        private protected void ReleaseController()
        {
            var logicController = _CurrentLogicController;
            if(logicController == null)
            {
                return;
            }
            
            // Resets the controller's data links and forgets it, so the next Play sets up a
            // controller from scratch.
            logicController.ResetDataLinks();
            _CurrentLogicController = null;
        }

        /// <summary>
        /// The internal implementation of OnDestroy.
        /// </summary>
        protected virtual void OnDestroy()
        {
            // Stop runs first so the graph is halted before the controller's data links are reset.
            Stop();
            ReleaseController();
        }

        /// <summary>
        /// Starts processing LogicController.
        /// </summary>
        public void Play()
        {
            // Play is ignored while the component is inactive or disabled, and while already
            // playing or paused, so calling it twice does not restart.
            if(isActiveAndEnabled && _PlayState == PlayState.Stopped)
            {
                var logicController = CreateController();
                // If CreateController returns a different controller, the current one is released
                // before the new one is set up. The same instance is kept without rebinding.
                if(_CurrentLogicController != logicController)
                {
                    if(_CurrentLogicController != null)
                    {
                        ReleaseController();
                    }
                    _CurrentLogicController = logicController;
                    SetupLogicController();
                }

                var newLogicController = _CurrentLogicController;
                // When no controller is available, the state stays Stopped and no graph is
                // started.
                if(newLogicController == null)
                {
                    return;
                }

                _PlayState = PlayState.Playing;

                // Build main graph for this instance.
                _MainGraph = newLogicController.MainGraph;
                _MainGraph.Play();
            }
        }

        /// <summary>
        /// Stops processing LogicController.
        /// If you call Play() again after calling Stop(), the behavior will be restarted.
        /// </summary>
        public void Stop()
        {
            // Only a playing or paused graph is stopped. Clearing the reference afterwards turns
            // the ticks, Pause and Resume into no-ops.
            if(_MainGraph == null || _PlayState == PlayState.Stopped)
            {
                return;
            }

            _PlayState = PlayState.Stopped;
            _MainGraph.Stop();
            _MainGraph = null;
        }

        /// <summary>
        /// Pauses processing of LogicController.
        /// </summary>
        public void Pause()
        {
            if(_MainGraph == null || _PlayState != PlayState.Playing)
            {
                return;
            }

            _PlayState = PlayState.Paused;
            _MainGraph.Pause();
        }

        /// <summary>
        /// Resumes processing of LogicController after it has been paused.
        /// </summary>
        public void Resume()
        {
            // Also requires the component to be active and enabled, so a direct Resume on a
            // disabled component leaves it paused.
            if(isActiveAndEnabled && _MainGraph != null && _PlayState == PlayState.Paused)
            {
                _PlayState = PlayState.Playing;
                _MainGraph.Resume();
            }
        }
    }
}
