using System;

namespace MelbeMex.PatientStudyCentric
{
    public class OfflineDataException : Exception
    {
        /// <summary>
        /// Static, so every instance shares both times; each new exception overwrites timeStamp.
        /// </summary>
        private static DateTime timeStamp;
        private static DateTime timeStampPrev;

        public OfflineDataException()
        {
            timeStamp = DateTime.Now;
        }

        /// <summary>
        /// Use this method to reset the static variable outside class
        /// </summary>
        public static void reset()
        {
            timeStampPrev = DateTime.MinValue;
        }

        /// <summary>
        /// Check if the method has been fired in less then 10 seconds, to avoid showing consecutive same messages.
        /// </summary>
        public bool shouldShowError()
        {
            // MinValue, the initial and reset state, always shows the error.
            if (timeStampPrev == DateTime.MinValue)
            {
                timeStampPrev = DateTime.Now;
                return true;
            }
            else
            {
                TimeSpan span = timeStamp - timeStampPrev;
                timeStampPrev = timeStamp;
                // Example: exceptions created 4 s apart give 4 < 10, so false.
                return span.TotalSeconds >= 10;
            }
        }
    }
}
