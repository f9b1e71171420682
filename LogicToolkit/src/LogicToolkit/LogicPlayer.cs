using UnityEngine;
using UnityEngine.Pool;
using System;
using System.Collections.Generic;
using Internal;

namespace LogicToolkit
{
    /// <summary>
    ///     Component that plays back a <see cref="LogicAsset"/> through a runtime copy of it.
    /// </summary>
    [AddComponentMenu("Logic Toolkit/Logic Player")]
    [DisallowMultipleComponent]
    [MenuName("")]
    [HelpURL("https://logictoolkit-docs.vendor.example/manual/architecture/objects/logicplayer.html")]
    public class LogicPlayer : LogicPlayerBase
    {
        /// <summary>
        /// Both override collections are created here so the override methods can be called before
        /// any serialized data is loaded.
        /// </summary>
        public LogicPlayer()
        {
            _VariableOverrides = new VariableOverrideStore();
            _VariableOverrideAssets = new List<VariableOverrideAsset>();
        }

        /// <summary>
        ///     Gets or sets the underlying asset to play back.
        /// </summary>
        public LogicAsset Asset
        {
            get => _Asset;
            set
            {
                // Assigning the same asset again returns early, so playback is not restarted.
                if (_Asset == value) return;
                _Asset = value;
                OnAssetChanged();
            }
        }

        internal LogicAsset GetRuntimeAsset() => _RuntimeAsset;

        /// <summary>
        /// Prefers the runtime copy once it exists and falls back to the assigned asset, so callers
        /// see the overridden blackboard after initialization.
        /// </summary>
        internal LogicAsset GetEffectiveAsset() {
            if (_RuntimeAsset != null) {
                return  _RuntimeAsset;
            }

            return _Asset;
        }

        /// <summary>
        /// Lock-free add: if another thread swapped the delegate between read and exchange, the
        /// loop retries with the newer value instead of losing either registration.
        /// </summary>
        internal void AddReadyCallback(Action a) {
            var current = _PostLogicInitialization;
            Action previous;
            do
            {
               previous = current;
               var combined = (Action) Delegate.Combine(previous, a);
               current = System.Threading.Interlocked.CompareExchange(ref _PostLogicInitialization, combined, previous);
            } while ((object) current != previous);
        }

        /// <summary>
        /// Same retry loop as AddReadyCallback; removing a handler that was never added leaves the
        /// delegate unchanged.
        /// </summary>
        internal void RemoveReadyCallback(Action a) {
            var current = _PostLogicInitialization;
            Action previous;
            do
            {
               previous = current;
               var removed = (Action) Delegate.Remove(previous, a);
               current = System.Threading.Interlocked.CompareExchange(ref _PostLogicInitialization, removed, previous);
            } while ((object) current != previous);
        }

        /// <summary>
        ///     Gets the <see cref="LogicController"/> of the runtime copy, or of the assigned asset if no copy exists yet.
        /// </summary>
        [IgnoreGenerator]
        public override LogicController LogicController
        {
            get
            {
                // The copy takes precedence; returns null when neither a copy nor an assigned
                // asset exists.
                if (_RuntimeAsset != null)
                {
                    return _RuntimeAsset.LogicController;
                }
                else if (_Asset != null)
                {
                    return _Asset.LogicController;
                }
                else return default;
            }
        }

        /// <summary>
        ///     Checks whether an override exists for a variable.
        /// </summary>
        /// <param name="variableId">The id of the variable to find.</param>
        /// <returns>Returns true if an override is found, otherwise false.</returns>
        public bool HasVariableOverride(long variableId) => _VariableOverrides.HasOverride(variableId);

        /// <summary>
        ///     Tries to create an override for a variable.
        /// </summary>
        /// <typeparam name="T">Type of override to set.</typeparam>
        /// <param name="variableId">The id of the variable to override.</param>
        /// <param name="value">The value to set the override to.</param>
        /// <returns>Returns true if the override was successfully created, otherwise false.</returns>
        public bool SetVariableOverride<T>(long variableId, T value)
        {
            // Checks against the assigned asset rather than the copy, so overrides can be set
            // before playback starts. Fails when there is no asset, no such variable, or T cannot
            // be stored in the variable's type.
            var blackboard = _Asset?.LogicController?.Blackboard;
            if (blackboard != null && blackboard.TryGetVariable(variableId, out var variable) && variable.GetValueType().IsAssignableFrom(typeof(T)))
                return _VariableOverrides.SetOverride<T>(variableId, value);

            return false;
        }

        /// <summary>
        ///     Tries to get an override for a variable.
        /// </summary>
        /// <typeparam name="T">Type of override to get.</typeparam>
        /// <param name="variableId">The id of the variable to override.</param>
        /// <param name="value">the variable value.</param>
        /// <returns>Returns true if the override was found and assigned, otherwise false.</returns>
        public bool TryGetVariableOverride<T>(long variableId, out T value) =>
            _VariableOverrides.TryGetOverride<T>(variableId, out value);

        /// <summary>
        ///     Remove an override for a variable.
        /// </summary>
        /// <param name="variableId">The id of the variable to remove.</param>
        /// <returns>Returns true if the override was found and removed, otherwise false.</returns>
        public bool RemoveVariableOverride(long variableId) => _VariableOverrides.RemoveOverride(variableId);

        /// <summary>
        ///     Removes all variable overrides.
        /// </summary>
        public void ClearVariableOverride() => _VariableOverrides.ClearOverrides();

        /// <summary>
        ///     Checks whether the asset reference exists in the list.
        /// </summary>
        /// <param name="asset">Asset reference to find.</param>
        /// <returns>Returns true if the asset is found, otherwise false.</returns>
        public bool HasVariableOverrideAsset(VariableOverrideAsset asset) => _VariableOverrideAssets.Contains(asset);

        /// <summary>
        ///     Adds a variable override asset to the list.
        /// </summary>
        /// <param name="asset">Asset reference to add.</param>
        /// <returns>Returns true if the asset was successfully added, otherwise false.</returns>
        public bool RegisterVariableOverrideAsset(VariableOverrideAsset asset)
        {
            // Duplicates and null are rejected, and an asset whose Target is not the currently
            // assigned asset is refused.
            if (asset != null && _VariableOverrideAssets.Contains(asset) == false)
                if (asset.Target == _Asset)
                {
                    _VariableOverrideAssets.Add(asset);
                    return true;
                }

            return false;
        }

        /// <summary>
        ///     Removes a variable override asset from the list.
        /// </summary>
        /// <param name="asset">Asset to remove.</param>
        /// <returns>Returns true if the asset was successfully removed, otherwise false.</returns>
        public bool UnregisterVariableOverrideAsset(VariableOverrideAsset asset) => _VariableOverrideAssets.Remove(asset);

        /// <summary>
        ///     Removes all variable override assets from the list.
        /// </summary>
        public void ClearVariableOverrideAsset() => _VariableOverrideAssets.Clear();

        /// <summary>
        /// Builds the copy only once per assigned asset; later calls return the existing
        /// controller.
        /// </summary>
        private protected override LogicController CreateController()
        {
            if (_RuntimeAsset == null && _Asset != null)
            {
                // remember which asset the copy was made from
                _RuntimeAssetSource = _Asset;

                // create a new instance (a copy)
                _RuntimeAsset = Instantiate(_Asset);
                // The copy's controller is pointed at this player and at the copy, so it refers to
                // neither the source asset nor another player.
                _RuntimeAsset.LogicController._Player = this;
                _RuntimeAsset.LogicController.SetOwner(_RuntimeAsset);

                // setup the variable overrides
                using (CollectionPool<HashSet<long>, long>.Get(out var trackVariableIds))
                {
                    var blackboard = _RuntimeAsset.LogicController.Blackboard;

                    // Per-object overrides are applied before the override assets. The shared id
                    // set is passed to each, so later sources can see which variables were already
                    // overridden.
                    _VariableOverrides.ApplyOverrides(blackboard, trackVariableIds);

                    // Null entries in the list are skipped.
                    foreach (var logicAsset in _VariableOverrideAssets)
                        if (logicAsset != null)
                            logicAsset.ApplyOverrides(blackboard, trackVariableIds);
                }

                // notify listeners that the copy is ready
                _PostLogicInitialization?.Invoke(); 
            }

            // Null when no asset is assigned.
            if (_RuntimeAsset != null)
            {
                return _RuntimeAsset.LogicController;
            }
            else return default;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The copy exists only while playing; clearing the field keeps a later call from using
            // the destroyed object.
            if (_RuntimeAsset != null)
            {
                Destroy(_RuntimeAsset);
                _RuntimeAsset = null;
            }
        }

        /// <summary>
        /// Rebuilds playback after the assigned asset changes. It does nothing until a copy exists
        /// or when the copy was made from the current asset.
        /// </summary>
        private void OnAssetChanged()
        {
            // skip this if there is no runtime copy or the assigned asset is unchanged
            if (_RuntimeAsset == null || (_RuntimeAssetSource == _Asset))
            {
                // do nothing
            }
            else
            {
                // store playback state
                var playState = PlayState;

                // stop playback
                Stop();

                // release the current controller
                ReleaseController();

                // Destroy Asset
                Destroy(_RuntimeAsset);
                // Clearing the copy lets the next Play build a fresh copy from the new asset.
                _RuntimeAsset = null;

                // only resume when an asset is assigned and playback was running
                if (_Asset == null || playState == PlayState.Stopped)
                {
                    return;
                }

                // start playback
                Play();
                
                // restore paused state
                if (playState == PlayState.Paused)
                {
                    // Paused playback is restored by playing first and then pausing, so the new
                    // copy reaches the same state.
                    Pause();
                }
            }
        }

        /// <summary>
        /// Inspector edits bypass the Asset setter, so this path keeps the copy in line with a
        /// serialized change.
        /// </summary>
        private void OnValidate()
        {
            // ensure the runtime copy follows the assigned asset
            OnAssetChanged();
        }

        [SerializeField, HideInInspector]
        LogicAsset _Asset;

        [SerializeField]
        private VariableOverrideStore _VariableOverrides;
        internal const string VariableOverridesFieldName = nameof(_VariableOverrides);

        [SerializeField]
        private List<VariableOverrideAsset> _VariableOverrideAssets;
        internal const string VariableOverrideAssetsFieldName = nameof(_VariableOverrideAssets);


        /// <summary>
        /// Runtime copy; never serialized, so it is rebuilt in each session.
        /// </summary>
        [NonSerialized] LogicAsset _RuntimeAsset;
        /// <summary>
        /// The asset the current copy was made from; OnAssetChanged compares it with the assigned
        /// asset.
        /// </summary>
        [NonSerialized] LogicAsset _RuntimeAssetSource;
        /// <summary>
        /// Ready listeners, invoked each time a new copy is created and overridden.
        /// </summary>
        [NonSerialized] Action _PostLogicInitialization;
    }
}
