/*
 * Pausable clock that reads one of Unity's time sources. While playing, Time is the source time
 * since the last start or resume plus an offset; pausing folds the elapsed time into that offset,
 * and Time reads 0 while stopped. Play acts only from Stopped, Pause only from Playing and Resume
 * only from Paused; other calls are ignored.
 */
using UnityEngine;

namespace LogicToolkit
{
    public sealed class Timer
    {
        public PlayState PlayState => _PlayState;

        public float Time
        {
            get
            {
                switch (_PlayState)
                {
                    case PlayState.Stopped:
                        return 0;

                    case PlayState.Playing:
                        return Now();

                    case PlayState.Paused:
                        return _Offset;

                    default: return 0;
                }
            }
        }



        private PlayState _PlayState = PlayState.Stopped;

        private float _Origin = 0;
        private float _Offset = 0;

        private TimerType _TimerType;



        /// <summary>
        /// Example: Play(Normal, 2) at source time 10 reads 7 at 15. Pausing there stores 7, and
        /// resuming at 20 makes time 21 read 8, so the paused seconds are skipped.
        /// </summary>
        private float Now()
        {
            return SourceTime() - _Origin + _Offset;
        }

        private float SourceTime()
        {
            switch (_TimerType)
            {
                case TimerType.Normal: return UnityEngine.Time.time;
                case TimerType.Unscaled: return UnityEngine.Time.unscaledTime;
                case TimerType.Fixed: return UnityEngine.Time.fixedTime;
                case TimerType.FixedUnscaled: return UnityEngine.Time.fixedUnscaledTime;
                case TimerType.Realtime: return UnityEngine.Time.realtimeSinceStartup;
                // An unknown timer type reads Time.time.
                default: return UnityEngine.Time.time;
            }
        }

        private void InitOrigin()
        {
            _Origin = SourceTime();
        }

        private void PauseTimer()
        {
            // Freezes the elapsed time in _Offset, which Time returns while paused.
            _Offset = Now();
            InitOrigin();
        }


        

        public void Play(TimerType timerType)
        {
            Play(timerType, 0);
        }
        
        public void Play(TimerType timerType, float offset)
        {
            // Play while playing or paused does nothing, so the timer type and start offset change
            // only after Stop.
            if (_PlayState == PlayState.Stopped)
            {
                _TimerType = timerType;
                InitOrigin();
                _Offset = offset;

                _PlayState = PlayState.Playing;
            }
        }

        public void Stop()
        {
            // Stop leaves _Offset as it is, but Time reads 0 while stopped and the next Play
            // overwrites it.
            if (_PlayState != PlayState.Stopped)
            {
                _PlayState = PlayState.Stopped;
            }
        }

        public void Pause()
        {
            if (_PlayState == PlayState.Playing)
            {
                PauseTimer();
                _PlayState = PlayState.Paused;
            }
        }

        public void Resume()
        {
            if (_PlayState == PlayState.Paused)
            {
                _PlayState = PlayState.Playing;
                // Restarting the origin at resume time leaves the paused interval out of Time.
                InitOrigin();
            }
        }
    }
}
