/*
 * Task that waits a set number of seconds using a pooled Timer of the chosen type. Activation
 * starts the timer and records its start time, and each execute step turns elapsed time into
 * progress. The task succeeds once progress reaches 1 and outputs how far time has run past the
 * limit. Pause and resume are passed to the timer.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit
{
    [Serializable]
    [HideResultField()]
    [DisallowedTypes(typeof(ServiceNode))]
    public class WaitForSeconds : TaskComponent, IProgressComponent, IPauseReceiver
    {
        [SerializeField]
        private InputField<float> _Seconds = new InputField<float>();
        [SerializeField]
        private TimerType _TimerType = TimerType.Normal;
        [SerializeField]
        private OutputDataPort<float> _Overflow = new OutputDataPort<float>();

        private float _StartTime;
        private Timer _Timer;
        private ProgressPlayer _ProgressPlayer = new ProgressPlayer();

        #region implementation

        ProgressPlayer IProgressComponent.ProgressPlayer
            => _ProgressPlayer;

        protected override void OnActivated()
        {
            _Timer = GenericPool<Timer>.Get();
            _Timer.Play(_TimerType);
            _StartTime = _Timer.Time;

            _ProgressPlayer.IsActive = true;
            _ProgressPlayer.CurrentProgress = default;
        }

        protected override void OnDeactivated()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                GenericPool<Timer>.Release(_Timer);
            }

            _ProgressPlayer.IsActive = false;
        }

        protected virtual void OnProgress(float progress)
        {
        }

        protected override TaskStatus OnExecute()
        {
            // Progress is not clamped here: with 2 seconds set, 3 elapsed seconds give progress
            // 1.5, success and an overflow of 1. A zero or negative duration gives progress 1 at
            // once.
            var time = _Timer.Time - _StartTime;
            var seconds = _Seconds.Value;
            var progress = seconds > 0f ? time / seconds : 1f;

            _ProgressPlayer.CurrentProgress = progress;
            // OnProgress is called before the completion check, so subclasses also see the final
            // step.
            OnProgress(progress);

            if (progress >= 1f)
            {
                _Overflow.SetValue(time - seconds);
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                _Timer.Pause();
            }
            else
            {
                _Timer.Resume();
            }
        }

        #endregion
    }
}
