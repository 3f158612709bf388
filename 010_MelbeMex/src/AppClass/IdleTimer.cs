/*
 * Tracks user inactivity with a DispatcherTimer set to the given minutes. Key, mouse-button and
 * wheel input seen by WPF's InputManager restarts the count. The first tick unhooks both handlers
 * and calls onIdle, so each instance fires at most once.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// Calls onIdle once when no key or mouse input reached the application for the given minutes.
    /// </summary>
    public class IdleTimer
    {
        private DispatcherTimer m_timer;

        private Action m_onIdle;

        public IdleTimer(int minutes, Action onIdle)
        {
            m_onIdle = onIdle;
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromMinutes(minutes);
            m_timer.Tick += timer_Tick;
            InputManager.Current.PreProcessInput += input_PreProcessInput;
            m_timer.Start();
        }

        public void Stop()
        {
            InputManager.Current.PreProcessInput -= input_PreProcessInput;
            m_timer.Tick -= timer_Tick;
            m_timer.Stop();
        }

        private void input_PreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            // Plain mouse movement arrives as a base MouseEventArgs, matches none of these types,
            // and does not restart the count.
            if (e.StagingItem.Input is KeyboardEventArgs || e.StagingItem.Input is MouseButtonEventArgs || e.StagingItem.Input is MouseWheelEventArgs)
            {
                // restart the count
                m_timer.Stop();
                m_timer.Start();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Unhooks before the callback, so input arriving while onIdle runs cannot restart a
            // timer that has already fired.
            Stop();
            m_onIdle?.Invoke();
        }
    }
}
