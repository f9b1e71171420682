/*
 * Runs a Unity AsyncOperation as a task. Activation resets progress to zero and calls the
 * subclass's Begin to start the operation, and each execute step polls it. Progress changes are
 * copied to the progress player and the Progress port and fire ProgressChanged again. When the
 * operation reports isDone, the operation is written to its output port and the task succeeds.
 */
using UnityEngine;

namespace LogicToolkit
{
    public abstract class AsyncOperationComponent<TAsyncOperation> : TaskComponent, IProgressComponent
        where TAsyncOperation : AsyncOperation
    {
        [SerializeField]
        [FieldOrder(-1)]
        private OutputExecutePort _ProgressChanged = new OutputExecutePort();
        [SerializeField]
        [FieldOrder(-1)]
        private OutputDataPort<float> _Progress = new OutputDataPort<float>();
        [SerializeField]
        private OutputDataPort<TAsyncOperation> _AsyncOperation = new OutputDataPort<TAsyncOperation>();

        private TAsyncOperation _Operation;
        private ProgressPlayer _ProgressPlayer = new ProgressPlayer();

        #region implementation

        ProgressPlayer IProgressComponent.ProgressPlayer
            => _ProgressPlayer;

        protected override void OnActivated()
        {
            base.OnActivated();

            _ProgressPlayer.IsActive = true;
            // Progress is reset before Begin runs, so ProgressChanged fires for the new run even
            // when Begin returns null.
            SetProgress(default);
            _Operation = Begin();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            _ProgressPlayer.IsActive = false;
        }

        private void SetProgress(float value)
        {
            _ProgressPlayer.CurrentProgress = value;
            _Progress.SetValue(value);
            _ProgressChanged.Stop();
            _ProgressChanged.Play((_, __) => true);
        }

        protected override TaskStatus OnExecute()
        {
            // A null result from Begin makes every execute step fail.
            if (_Operation == null)
            {
                return TaskStatus.Failure;
            }

            var progress = _Operation.progress;

            // The comparison is exact, so any float change updates the outputs and fires
            // ProgressChanged, while an unchanged value fires nothing.
            if (_ProgressPlayer.CurrentProgress != progress)
            {
                SetProgress(progress);
            }

            if (_Operation.isDone)
            {
                _AsyncOperation.SetValue(_Operation);
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        #endregion

        protected abstract TAsyncOperation Begin();
    }
}
