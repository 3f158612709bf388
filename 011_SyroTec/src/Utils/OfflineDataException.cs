using System;

namespace SyroTec.Utils
{
    /// <summary>
    /// The time fields are static, so throttling is shared by every instance.
    /// </summary>
    public class OfflineDataException : Exception
    {
        private static DateTime timeStamp;
        private static DateTime timeStampPrev;

        /// <summary>
        /// Each new instance moves the shared timestamp forward, even if shouldShowError is never
        /// called.
        /// </summary>
        public OfflineDataException()
        {
            timeStamp = DateTime.Now;
        }

        /// <summary>
        /// Call this to make the next shouldShowError return true again.
        /// </summary>
        public static void reset()
        {
            timeStampPrev = DateTime.MinValue;
        }

        /// <summary>
        /// control the error to be display if the offline exception come too fast
        /// </summary>
        /// <returns>true if should show exception error, false if skip</returns>
        public bool shouldShowError()
        {
            if (timeStampPrev == DateTime.MinValue)
            {
                timeStampPrev = DateTime.Now;
                return true;    // always first time should show error
            }

            // Measures against the previous shown or skipped exception, so a steady stream under
            // 10 seconds apart stays hidden.
            TimeSpan timeWindow = timeStamp - timeStampPrev;
            timeStampPrev = timeStamp;

            if (timeWindow.TotalSeconds < 10)   // skip to much exception
            {
                return false;
            }
            return true;

        }

    }
}
