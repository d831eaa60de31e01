/*
 * Tracks a file send as a state machine in which pausing and resuming each take two calls. The
 * first call raises a request flag that callers can read, and the second call clears that flag and
 * commits the new state.
 */
using System.Windows.Forms;
using GALTAVEX;

namespace GALTAVEX.UserControls
{
    public class FileSending
    {
        private bool pauseFlag = false;
        private bool unpauseFlag = false;
        private int pausedLine = 1;
        private SendingState state = SendingState.NOTSENDING;

        public SendingState State
        {
            get
            {
                return state;
            }
        }

        public int PausedLine
        {
            get
            {
                return pausedLine;
            }
            set
            {
                pausedLine = value;
            }
        }

        public bool PerformPauseFlag
        {
            get
            {
                return pauseFlag;
            }
        }

        public bool PerformUnpauseFlag
        {
            get
            {
                return unpauseFlag;
            }
        }

        /// <summary>
        /// The first call only raises pauseFlag, which shows through PerformPauseFlag. The next
        /// call lowers it and sets PAUSED.
        /// </summary>
        public void Pause()
        {
            if (!pauseFlag)
            {
                pauseFlag = true;
            }
            else
            {
                pauseFlag = false;
                state = SendingState.PAUSED;
            }
        }

        /// <summary>
        /// Works like Pause: the first call raises unpauseFlag, and the second lowers it and sets
        /// SENDING.
        /// </summary>
        public void Unpause()
        {
            if (!unpauseFlag)
            {
                unpauseFlag = true;
            }
            else
            {
                state = SendingState.SENDING;
                unpauseFlag = false;
            }
        }

        /// <summary>
        /// Restores the start values, with pausedLine back at 1.
        /// </summary>
        public void reset()
        {
            pauseFlag = false;
            unpauseFlag = false;
            pausedLine = 1;
            state = SendingState.NOTSENDING;
        }

    }
}
