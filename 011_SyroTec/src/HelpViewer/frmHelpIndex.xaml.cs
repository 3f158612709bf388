/*
 * Lists help topics and opens the chosen one in a help viewer window, reusing a viewer that is
 * already open for the same URL. The list constructor fills the static HelpURLs.mydataSource from
 * string pairs, and the Loaded handler binds the list box to it. Selecting an item,
 * double-clicking it or pressing Open all run the same open path, which closes the index
 * afterwards. Open viewers are tracked in a static dictionary keyed by URL and shared by every
 * index window; a viewer's Closing handler removes its own entry.
 */
using SyroTec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyroTec.HelpViewer {
	public partial class frmHelpIndex : Window {
		/// <summary>
		/// URL to open viewer. Only the list constructor creates it, and the open path indexes it,
		/// so a window built that way must exist before anything is opened.
		/// </summary>
		static Dictionary<String, frmHelpViewer> helpList = null;
		public frmHelpIndex() {

			InitializeComponent();
			this.Owner = Common.Functions.GetOwnerWindow();
		}

		/// <summary>
		/// Forgets the tracked viewers without closing them, so a later open of the same URL builds
		/// a second viewer.
		/// </summary>
		public static void Clear() {
			if (helpList != null) {
				helpList.Clear();
			}
		}

		public frmHelpIndex(List<Tuple<string, string>> hURLs) {
			InitializeComponent();
			if (helpList == null) {
				// The capacity comes from the first list only; later windows reuse this dictionary
				// as it is.
				helpList = new Dictionary<string, frmHelpViewer>(hURLs.Count);
			}
			this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SyroTec;component/Images/Help32x.png", UriKind.RelativeOrAbsolute));

			// The source is static, so building a new index window replaces the items shared by
			// every index window.
			if (HelpURLs.mydataSource == null) {
				HelpURLs.mydataSource = new List<HelpURLs>();
			} else {
				HelpURLs.mydataSource.Clear();
			}
			foreach (Tuple<String, String> t in hURLs) {
				HelpURLs.mydataSource.Add(new HelpURLs(t.Item1, t.Item2));
			}
			helpListBox.FontSize = Settings.settings.Font_Size;
        }

        public frmHelpIndex(String URL) {

			InitializeComponent();
		}


		private void frmHelpIndex_Loaded(object sender, RoutedEventArgs e) {
			helpListBox.ItemsSource = HelpURLs.mydataSource;
		}
		private void helpListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			btnOpen_Click(sender, new RoutedEventArgs());
		}
		private void Close_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}
		private void btnOpen_Click(object sender, RoutedEventArgs e) {
			if (helpListBox.SelectedItem != null) {
				HelpURLs s = helpListBox.SelectedItem as HelpURLs;
				if (s != null && !string.IsNullOrEmpty(s.url)) {
					try {
						// An existing viewer is restored and raised. Setting Topmost to true and
						// then false brings it to the front without leaving it pinned above other
						// windows.
						if (helpList.ContainsKey(s.url)) {
							frmHelpViewer FV = helpList[s.url];
							FV.WindowState = WindowState.Normal;
							FV.BringIntoView();
							FV.Topmost = true;
							FV.Topmost = false;
							FV.Focus();
						} else {
							frmHelpViewer FV = new frmHelpViewer("", s.url);
							// The viewer is registered before Show, and its Closing hook removes
							// the entry again.
							helpList.Add(s.url, FV);
							FV.Closing += new CancelEventHandler(FHV_Closing);
							FV.Show();
						}
					} catch (Exception) {
						// Any failure in the lookup or creation shows this message. The index
						// window still closes on the next line.
						MessageBox.Show("Help is not available", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					this.Close();
				}
			}
		}
		private void FHV_Closing(object sender, CancelEventArgs e) {
			// The removal uses the viewer's URL property, so it drops the entry only if that
			// equals the s.url key it was added under.
			helpList.Remove((sender as frmHelpViewer).URL);
			(sender as frmHelpViewer).Closing -= FHV_Closing;
		}

		/// <summary>
		/// Opening on selection means a single click opens the topic and closes the index.
		/// </summary>
		private void helpListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Trigger the btnOpen event when hyperlinks are selected
			btnOpen_Click(sender, new RoutedEventArgs());
		}
	}
}
