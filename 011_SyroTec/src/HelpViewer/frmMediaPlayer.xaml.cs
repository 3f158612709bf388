/*
 * A simple media player window with play, pause and stop buttons and a seek slider. The URL
 * constructor starts playback at once and starts a two-second timer that copies the playback
 * position into the slider. While the user drags the slider the timer leaves it alone, and
 * releasing it seeks the media to the slider's value. When the media opens, its length sets the
 * slider range. Closing the window stops and releases the media first.
 */
using SyroTec.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SyroTec.HelpViewer
{
    /// <summary>
    /// Interaction logic for frmMediaPlayer.xaml
    /// </summary>
    public partial class frmMediaPlayer : Window
    {
        DispatcherTimer dt;
        /// <summary>
        /// Set only between the slider's drag start and drag completion; it keeps the timer from
        /// overwriting the user's drag.
        /// </summary>
        bool sliderDragging;
        public frmMediaPlayer()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/SyroTec;component/Images/Help32x.png", UriKind.RelativeOrAbsolute));
        }
        public string URL
        {
            get;
            private set;
        }
        public frmMediaPlayer(string url) : this()
        {
            this.URL = url;
            dt = new DispatcherTimer();
            dt.Tick += Dt_Tick;
            // The slider moves in two-second steps, so the thumb can lag playback by up to that
            // long.
            dt.Interval = new TimeSpan(0, 0, 2);
            dt.Start();
            this.mediaElement.Source = new Uri(url);
            this.mediaElement.ScrubbingEnabled = true;
            this.mediaElement.Play();
        }

        private void Dt_Tick(object sender, EventArgs e)
        {
            if (!sliderDragging)
            {
                mediaSlider.Value = mediaElement.Position.TotalSeconds;
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            mediaElement.Stop();
            // Close releases the loaded media, not just the playback position.
            mediaElement.Close();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            mediaElement.Pause();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            mediaElement.Play();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The media is stopped and released before base.OnClosing runs.
            mediaElement.Stop();
            mediaElement.Close();
            StackTrace stackTrace = new StackTrace();
            var frames = stackTrace.GetFrames();
            var hasCallFromSystemClose = frames.FirstOrDefault(x => x.GetMethod() == typeof(Window).GetMethod("Close"));
            if (hasCallFromSystemClose != null)
            {
                base.OnClosing(e);
                return;
            }
            base.OnClosing(e);
        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (mediaElement.NaturalDuration.HasTimeSpan)
            {
                TimeSpan ts = mediaElement.NaturalDuration.TimeSpan;
                mediaSlider.Maximum = ts.TotalSeconds;
                mediaSlider.SmallChange = 1;
                // Large steps are a tenth of the length, capped at 10 seconds: a 60-second video
                // gives 6, a 300-second video gives 10.
                mediaSlider.LargeChange = Math.Min(10, ts.TotalSeconds / 10);
            }
        }
        
        private void mediaSlider_DragStarted(object sender, RoutedEventArgs e)
        {
            sliderDragging = true;
        }
        
        private void mediaSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            sliderDragging = false;
            // Seeks only once the drag ends, so the media is not repositioned on every thumb
            // movement.
            mediaElement.Position = TimeSpan.FromSeconds(mediaSlider.Value);
        }

        private void mediaElement_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
