/*
 * Loads DICOM files into a patient, study, series and image tree and lets the user edit tag values
 * in a data grid. Files come from a dialog, a drop on the tree or the App's startup list. Each
 * path first goes through DICOMDIR expansion, then .jsf/.img conversion by an external process,
 * and is then opened. The new headers are merged into the existing tree by PatientID,
 * StudyInstanceUID, SeriesInstanceUID and InstanceNumber. Grid edits are written to every loaded
 * dataset that shares the selected node's patient, study or series key, and mirrored into DcmItem
 * rows, whose oldVal keeps the pre-edit value for restore. The load, reload, remove and edit
 * handlers all read and change dcmFiles, currFile and the tree's list.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Diagnostics;
using Dicom;
using System.Reflection;

namespace DicomImport
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		/// <summary>
		/// The running App. It supplies the startup file names, the read-only flag and the list
		/// where conversion temp folders are recorded.
		/// </summary>
		private App currApp;
		/// <summary>
		/// Every loaded DicomFile. Entries are replaced on reload and removed by name or by
		/// reference, and group edits and GetDCMFiles scan it for files that share a key value.
		/// </summary>
		public 	List<DicomFile> dcmFiles { get; set; }
        /// <summary>
        /// The file behind the selected tree node, or the first file found by descending through
        /// first children. Group edits and GetDCMFiles take their filter value from it, so it must
        /// be set before they run.
        /// </summary>
        public DicomFile currFile { get; set; }
        /// <summary>
        /// Set by InitOEM when OEM_ files are found. The About box then drops a branding word and
        /// hides its logo.
        /// </summary>
        private bool hasOEM;
        /// <summary>
        /// The main grid or a nested sequence grid, whichever last took a cell selection,
        /// right-click or double-click. The restore-value menu works on this grid's selected row.
        /// </summary>
        private DataGrid currSQGrid;

        public MainWindow()
        {
			this.dcmFiles = new List<DicomFile>();
			this.currApp = (App)Application.Current;
            hasOEM = false;

			// InitOEM touches the about control and the window title, so it must run after
			// InitializeComponent.
			InitializeComponent();

            InitOEM();
        }

		private void browseDCM_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Multiselect = true;
			// The filter offers .dcm files plus DICOMDIR, .jsf/.img files for conversion, and all
			// files.
			ofd.Filter = "DCM Files|*.dcm;DICOMDIR|NorreDor DCM Files|*.jsf;*.img|All Files|*.*";

			// Cancelling the dialog leaves the loaded files and the tree as they are.
			if(ofd.ShowDialog() == false)
				return;

			LoadDcmFiles(ofd.FileNames.ToList());
		}

		/// <summary>
		/// For each path, ProcessDICOMDIR yields the files a DICOMDIR references; otherwise
		/// Convert_JSF_IMG yields the converted files, or for any other extension the path itself.
		/// Each resulting file replaces any loaded file of the same name and is opened. Only the
		/// files opened in this call are then built into headers and merged into the existing tree,
		/// so earlier nodes are kept.
		/// </summary>
		private void LoadDcmFiles(List<String> filenames)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// Only the files opened in this call; these alone are turned into headers and merged
			// below.
			List<DicomFile> dcmFiles_in = new List<DicomFile>();
			// Previously loaded files that are being loaded again; their old image nodes are taken
			// out of the tree before the merge.
			List<DicomFile> dcmFiles_old = new List<DicomFile> ();
			foreach (string filepath in filenames)
			{
				List<string> loadFilenames = null;
				loadFilenames = ProcessDICOMDIR(filepath);
				// An empty list here means the name is not DICOMDIR, the DICOMDIR could not be
				// read, or it had no usable records. The path is then passed to Convert_JSF_IMG,
				// which returns other extensions unchanged.
				if (loadFilenames.Count() == 0)
				{
					loadFilenames = Convert_JSF_IMG(filepath);
					// Empty only when a .jsf/.img conversion failed, because any other extension
					// comes back as a one-item list.
					if (loadFilenames.Count() == 0)
					{
						// Yes skips this path. No stops the loop, but files already opened still
						// go into the tree below.
						if (MessageBox.Show("Do you want to resume loading the rest of the files?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
							continue;
						else
							break;
					}
				}
				foreach (string stdfile in loadFilenames)
				{
					// Matching is by File.Name ignoring case, so loading a file again replaces its
					// earlier DicomFile instead of adding a second one.
					dcmFiles_old.AddRange(dcmFiles.FindAll(delegate (DicomFile x) { return x.File.Name.Equals(stdfile, StringComparison.CurrentCultureIgnoreCase); }));
					dcmFiles.RemoveAll(delegate (DicomFile x) { return x.File.Name.Equals(stdfile, StringComparison.CurrentCultureIgnoreCase); });

					try
					{
						DicomFile dcmFile = DicomFile.Open(stdfile, FileReadOption.Default);
						dcmFiles_in.Add(dcmFile);
						this.dcmFiles.Add(dcmFile);
					}
					catch (Dicom.DicomFileException ex)
					{
						if (string.Compare(stdfile, filepath) == 0)
							string.Format("Warning: loading {0}.\n{1}", stdfile, ex.Message);
						else
							string.Format("Warning: loading {0} in {1}.\n{2}", System.IO.Path.GetFileName(stdfile), filepath, ex.Message);

						// On a DicomFileException, the DicomFile carried by the exception is still
						// added, so the file appears in the list and the tree.
						dcmFiles_in.Add(ex.File);
						this.dcmFiles.Add(ex.File);
					}
				}
			}

			// The current tree list is reused so the merge keeps existing nodes; on first load it
			// is null and a new list is made.
			List<DcmHdr> items = this.dcmTree.ItemsSource as List<DcmHdr>;
			if (items == null)
				items = new List<DcmHdr>();

			// Builds the patient, study, series and image hierarchy for the newly opened files
			// only; the loops below rely on those four levels.
			List<DcmHdr> hdrs_in = DcmHdr.GetDcmHdrs(dcmFiles_in);
			//
			//we need to sort the old files (before reload) to avoid tree structure missing  
			//
			foreach (DicomFile dcmFile in dcmFiles_old)
			{
				// With deleteItem true, FindTreeItem removes each reloaded file's image node and
				// any non-Image ancestor left with no children, so the merge can re-add the file
				// without a duplicate node.
				FindTreeItem(items, dcmFile, true);
			}

			//
			//Merge tree model of new dcm files
			//
			foreach (DcmHdr patient in hdrs_in)
			{
				foreach (DcmHdr study in patient.nodes)
				{
					foreach (DcmHdr series in study.nodes)
					{
						foreach (DcmHdr image in series.nodes)
						{
							// Tags are stored as strings, so each is parsed back to a DicomTag for
							// the comparison; values are compared with string equality.
							DcmItem diPatientID = image.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.PatientID; });
							DcmItem diStudyUID = image.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.StudyInstanceUID; });
							DcmItem diSeriesUID = image.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.SeriesInstanceUID; });
							DcmItem diImageID = image.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.InstanceNumber; });

							// found means the image is already placed. Each inner level sets it
							// after adding or matching, so the outer loops break without adding a
							// parent node.
							bool found = false;
							foreach (DcmHdr patientOld in items)
							{
								if (patientOld.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.PatientID && di.val == diPatientID.val; }) != null)
								{
									foreach (DcmHdr studyOld in patientOld.nodes)
									{
										if (studyOld.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.StudyInstanceUID && di.val == diStudyUID.val; }) != null)
										{
											foreach (DcmHdr seriesOld in studyOld.nodes)
											{
												if (seriesOld.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.SeriesInstanceUID && di.val == diSeriesUID.val; }) != null)
												{
													foreach (DcmHdr imageOld in seriesOld.nodes)
													{
														// An image whose InstanceNumber already exists in
														// the matched series is not added to the tree,
														// though its file stays in dcmFiles.
														if (imageOld.dcmItems.Find(delegate (DcmItem di) { return DicomTag.Parse (di.tag) == DicomTag.InstanceNumber && di.val == diImageID.val; }) != null)
														{
															found = true;
															break;
														}
													}
													// The series matched but has no image with this
													// InstanceNumber, so only the image node is
													// attached.
													if (!found)
													{
														seriesOld.nodes.Add(image);
													}
													found = true;
													break;
												}
											}
											// The study matched but not the series, so the new
											// series node with its images is attached.
											if (!found)
											{
												studyOld.nodes.Add(series);
											}
											found = true;
											break;
										}
									}
									// The patient matched but not the study, so the new study
									// subtree is attached.
									if (!found)
									{
										patientOld.nodes.Add(study);
									}
									found = true;
									break;
								}
							}
							// No patient matched. The whole new patient node is added; later
							// images of that patient then match it through the loops above.
							if (!found)
							{
								items.Add(patient);
							}
						}
					}
				}
			}

			// DataContext is null only before the first load has assigned it.
			bool firstLoad = false;
			if (this.dcmTree.DataContext == null)
				firstLoad = true;

			this.dcmTree.DataContext = items;
			// Merged and re-added nodes land at the end of their lists, so the view is sorted by
			// label again.
			SortTreeView(this.dcmTree);
			if (firstLoad == true && this.dcmTree.Items.Count > 0)
			{
				// Only done when there is at least one root item; a first load where every file
				// failed leaves Items empty.
				DcmHdr selectItem = (DcmHdr)this.dcmTree.Items[0];
				ExpandAndSelectItem(this.dcmTree, selectItem);
			}
			Mouse.OverrideCursor = null;
		}


		/// <summary>
		/// Sorts each level's view by nodeText in ascending order and recurses into the children. A
		/// child container whose own containers are not generated yet gets a one-shot Loaded
		/// handler that sorts it when it appears. Sorting is applied to the ItemCollection view, so
		/// the underlying DcmHdr lists keep their order.
		/// </summary>
		private void SortTreeView(ItemsControl parentContainer)
		{
			if (parentContainer == null)
				return;

			// Clearing first keeps repeated calls from stacking duplicate sort descriptions.
			parentContainer.Items.SortDescriptions.Clear();
			parentContainer.Items.SortDescriptions.Add (new SortDescription("nodeText", ListSortDirection.Ascending));

			foreach (object item in parentContainer.Items)
			{
				TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (currentContainer != null && currentContainer.Items.Count > 0)
				{
					if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
					{
						// eh is declared before it is assigned so the delegate can unsubscribe
						// itself after its single run.
						RoutedEventHandler eh = null;
						eh = delegate (object e, RoutedEventArgs p) 
						{
							if (currentContainer.IsLoaded)
							{
								SortTreeView(currentContainer);
								currentContainer.Loaded -= eh;
							}
						};
						currentContainer.Loaded += eh;
					}
					else
					{
						SortTreeView(currentContainer);
					}
				}
			}
		}

		private void InitOEM()
		{
			hasOEM = false;

			// Looks for OEM_ files first in an app-specific folder under roaming application data.
			string oemDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PicomClient\";
			// When that folder is missing, the method returns at once and the working directory is
			// never checked.
			if (!Directory.Exists(oemDir))
				return;

			string[] oemFiles = Directory.GetFiles(oemDir, "OEM_*");
			// The working directory is searched only when the app-data folder exists but holds no
			// OEM_ file.
			if (oemFiles == null || oemFiles.Count() == 0)
			{
				oemDir = Directory.GetCurrentDirectory();
				oemFiles = Directory.GetFiles(oemDir, "OEM_*");
			}

			if (oemFiles != null && oemFiles.Count() > 0)
			{
				// On a match, a branding word is stripped from the title, the window becomes a
				// tool window and the About item is disabled and hidden.
				hasOEM = true;
				currApp.MainWindow.Title = currApp.MainWindow.Title.Replace("NorreDor ", "");
				currApp.MainWindow.WindowStyle = WindowStyle.ToolWindow;
				about.IsEnabled = false;
				about.Visibility = Visibility.Hidden;
			}
		}

        /// <summary>
        /// Returns the full paths of the files referenced by a DICOMDIR's directory records that
        /// exist on disk. The name test ignores case. A name other than DICOMDIR, a read error
        /// (shown in a message box) or a missing sequence gives an empty list.
        /// </summary>
        private List<String> ProcessDICOMDIR(String filepath)
        {
			List<String> list_out = new List<String>();

			if (Path.GetFileName(filepath).ToUpper().CompareTo("DICOMDIR") != 0)
				return list_out;

			DicomFile dcmFile = null;
            try
            {
                dcmFile = DicomFile.Open(filepath, FileReadOption.Default);
            }
            catch (Dicom.DicomFileException ex)
            {
                System.Windows.MessageBox.Show(String.Format("Error loading {0}.\n{1}", filepath, ex.Message));
                return list_out;
            }

			// Patient, study and series records have no ReferencedFileID and are skipped in the
			// loop below.
			DicomSequence seq = dcmFile.Dataset.Get<DicomSequence>(DicomTag.DirectoryRecordSequence, 0);
            if (seq == null)
				return list_out;

			String rootString = Path.GetDirectoryName(filepath);			
			foreach (DicomDataset ds in seq.Items)
			{
				DicomCodeString dcsFilename = ds.Get<DicomCodeString>(DicomTag.ReferencedFileID, 0);
				if (dcsFilename != null)
				{
					// Index -1 returns the whole multi-valued string joined by backslashes.
					// Example: values IMAGES and IM0001 give IMAGES\IM0001, which is then appended
					// to the DICOMDIR's folder.
					string filename = dcsFilename.Get<string>(-1);
					if (!string.IsNullOrEmpty (filename))
					{
						filename = rootString + @"\" + filename;
						// Referenced files that do not exist are skipped without a message.
						if (File.Exists(filename))
							list_out.Add(filename);
					}
				}
			}
			return list_out;
		}

        /// <summary>
        /// Any extension other than .jsf or .img is returned unchanged as a one-item list. For
        /// .jsf/.img files, an external converter from the working directory writes into a fresh
        /// temp folder, and every file it leaves there is returned. An empty list means failure and
        /// a message has been shown.
        /// </summary>
        private List<String> Convert_JSF_IMG(String filepath)
        {
			//convert .jsf/.img to .dcm

			List<String> list_out = new List<String>();

			String fileext = Path.GetExtension(filepath);			
			// The extension comparison ignores case, so .JSF and .Img also count.
			if (string.Compare (fileext, ".jsf", true) != 0 && string.Compare(fileext, ".img", true) != 0)
            {
				list_out.Add(filepath);
				return list_out;
			}

			string PStoreSCU = "";
			PStoreSCU = ".\\PStoreSCU.exe";

            // The relative path resolves against the current working directory, not the
            // executable's folder.
            if (!File.Exists(PStoreSCU))
            {
                MessageBox.Show(String.Format("{0} is not found to convert {1}", PStoreSCU, filepath));
                return list_out;
            }

			//
			//create the temp folder for scimg convert
			//
			string fn = Path.GetFileName(filepath);

			// The folder is keyed by file name only. It is deleted and recreated, so output from
			// an earlier run is never returned.
			string tempDcmFolder = Path.GetTempPath() + "DicomImport\\" + fn;
            try
            {
                if (Directory.Exists(tempDcmFolder))
                {
                    Directory.Delete(tempDcmFolder, true);
                }

				Directory.CreateDirectory(tempDcmFolder);
			}
			catch (System.IO.IOException ex)
            {
                MessageBox.Show(ex.Message);
                return list_out;
            }

            try
            {
				ProcessStartInfo pssi = new ProcessStartInfo(PStoreSCU);
				// The output folder goes in /Host and the source in /File, each quoted so paths
				// with spaces survive; the other switches are fixed text.
				pssi.Arguments = "/Host=\"" + tempDcmFolder + "\"" +
								" /Port=media /LocalAe=PICOM" +
								" /RemoteAE=PICOM " +
								"/File=\"" + filepath + "\"" +
								" /HeaderOnly" +
								" /LogFile=nolog";
				
				pssi.UseShellExecute = false;
				pssi.CreateNoWindow = true;
				pssi.WindowStyle = ProcessWindowStyle.Hidden;
				Process p = new Process();
				p.StartInfo = pssi;
				p.Start();
				// This blocks the UI thread until the converter exits. The exit code is not read;
				// success is judged only by the files found in the folder.
				p.WaitForExit();

				DirectoryInfo diTempDcm = new DirectoryInfo(tempDcmFolder);
				foreach (var fiDcm in diTempDcm.GetFiles())
				{
					list_out.Add(fiDcm.FullName);
				}
			}
			catch (System.Exception ex)
            {
                MessageBox.Show(String.Format("{0} failed converting {1}.\n{2}", PStoreSCU, filepath, ex.Message));
            }

			// After an exception, this second message also appears, because the list is still
			// empty.
			if (list_out.Count() == 0)
			{
				MessageBox.Show(String.Format("{0} failed converting {1}", PStoreSCU, filepath));
			}

			// The folder is recorded once per path, ignoring case, even when conversion failed.
			if (currApp.tempContainerPaths.Find(delegate (string p) {return p.Equals(tempDcmFolder, StringComparison.CurrentCultureIgnoreCase); }) == null)
            {
				currApp.tempContainerPaths.Add(tempDcmFolder);
			}

			return list_out;
        }

        /// <summary>
        /// Binds the grid to the node's rows; a null node, such as when the selection is cleared,
        /// empties the grid.
        /// </summary>
        private void RefreshGrid(DcmHdr dh)
        {
			if (dh == null)
			{
				this.dcmGrid.ItemsSource = null;
				return;
			}

			this.dcmGrid.ItemsSource = dh.dcmItems;
		}

		/// <summary>
		/// Writes value for tag dt into every loaded file whose filterTag value equals currFile's.
		/// Example: with the PatientID filter and currFile's PatientID "P1", every file with "P1"
		/// is changed. SQItem carries the path from FindObject when the edited row sits inside a
		/// sequence.
		/// </summary>
		private void UpdateGroup<T> (DicomTag dt, T value, DicomTag filterTag, DicomVR vr, DcmItem SQItem = null)
        {
            string filterValue = currFile.Dataset.Get<string>(filterTag, 0);
			foreach (var file in dcmFiles)
			{
				if (file.Dataset.Get<string>(filterTag, 0) == filterValue)
				{
					DcmItem.UpdateDcmItem<T>(file.Dataset, dt, value, vr, SQItem);

					DcmHdr dhTreeItem = (DcmHdr) this.dcmTree.SelectedItem;
					// Each matching file refreshes the selected node's rows again with the same
					// value. Later calls leave oldVal as the first call set it.
					UpdateGridItems(dhTreeItem, value.ToString(), dt, SQItem);
				}
			} 
		}

		/// <summary>
		/// Applies a new value to the matching DcmItem row of dh and, by recursion, of every
		/// descendant node. With SQItem, the search starts at the top-level sequence row named by
		/// SQItem.tag and follows SQItem's chain of first children down to the nested row. The
		/// first change stores the prior value in oldVal, and returning to it clears oldVal.
		/// Example: val A edited to B gives oldVal A; editing back to A clears it.
		/// </summary>
		private void UpdateGridItems(DcmHdr dh, string value, DicomTag dt, DcmItem SQItem = null)
        {

			DicomTag updDt = SQItem != null ? DicomTag.Parse(SQItem.tag) : dt;

			DcmItem item = dh.dcmItems.Find (delegate (DcmItem di) { return di.tag == updDt.ToString(); });
			if (item != null)
			{
				if (SQItem != null)
				{
					//
					//make also SQ items in DataGrid be updated
					//
					DcmItem SQItemForSearching = null;
					var itemsForSearching = SQItem.seq;
					// Each step takes the child row whose tag matches the next link of the SQItem
					// chain. The loop ends when the chain ends or the current row has no sequence.
					while (itemsForSearching != null && item.seq != null)
					{
						SQItemForSearching = item.seq.Find(di => di.tag == itemsForSearching.First().tag);
                        item = SQItemForSearching;
                        itemsForSearching = itemsForSearching.First().seq;
					}

					if (SQItemForSearching == null)
					{
						//reaching at the end, the last item is not SQ, needs to do a final replacement
						if (item.seq != null)
						{
							SQItemForSearching = item.seq.Find(di => di.tag == dt.ToString());
						}
					}

					if (SQItemForSearching != null)
					{
						if (SQItemForSearching.oldVal == null)
						{
							SQItemForSearching.oldVal = SQItemForSearching.val;
						}
						SQItemForSearching.val = value.ToString();
						if (SQItemForSearching.val == SQItemForSearching.oldVal)
						{
							SQItemForSearching.oldVal = null;
						}
					}
					else
					{
						if (item.oldVal == null)
						{
							item.oldVal = item.val;
						}
						item.val = value;
						if (item.val == item.oldVal)
						{
							item.oldVal = null;
						}
					}
				}
                else
                {
					if (item.oldVal == null)
					{
						item.oldVal = item.val;
					}
					item.val = value;
					if (item.val == item.oldVal)
					{
						item.oldVal = null;
					}
				}
			}

			// Recursing keeps the same tag on nodes below dh in step, such as every image under an
			// edited series.
			foreach (DcmHdr node in dh.nodes)
			{
				UpdateGridItems(node, value, dt, SQItem);
			}
		}

		/// <summary>
		/// Adds each node's file name once, with an exact case-sensitive match, depth first through
		/// the nodes.
		/// </summary>
		private void GetReloadFilenamesInNode(List<DcmHdr> hdrs, List<string> filenames)
        {
			foreach(DcmHdr hdr in hdrs)
            {
				if (filenames.Find(delegate (String x) { return x.Equals(hdr.dcmFile.File.Name); }) == null)
                {
					filenames.Add(hdr.dcmFile.File.Name);
				}
				GetReloadFilenamesInNode(hdr.nodes, filenames);
			}
		}

		/// <summary>
		/// Empties the list and, bottom up, the child lists of every node in it. The removals are
		/// gathered first because a List cannot change while foreach enumerates it.
		/// </summary>
		private void RemoveDcmHdrInNode (List<DcmHdr> hdrs)
        {
			List<DcmHdr> hdrsToRemove = new List<DcmHdr>();

			foreach (DcmHdr hdr in hdrs)
			{				
				RemoveDcmHdrInNode(hdr.nodes);
				hdrsToRemove.Add(hdr);
			}

			foreach (DcmHdr hdr in hdrsToRemove)
            {
				hdrs.Remove(hdr);
			}
		}

		private void reloadDCM_Click(object sender, RoutedEventArgs e)
        {
			List<string> filenames = new List<string>();
			// The names are copied first because LoadDcmFiles removes and re-adds entries in
			// dcmFiles.
			foreach(DicomFile dcmFile in this.dcmFiles)
            {
				filenames.Add(dcmFile.File.Name);
			}
			// Every file is reopened from disk and replaces its in-memory DicomFile, so edits not
			// yet written to disk are replaced by the file contents.
			LoadDcmFiles(filenames);
		}

		private void saveDCM_Click(object sender, RoutedEventArgs e)
		{
			SaveDCMWindow newWindow = new SaveDCMWindow();
			newWindow.Owner = this;
			newWindow.Show();
			// The save window is shown modeless, and this window is disabled instead of being
			// blocked by ShowDialog.
			this.IsEnabled = false;
		}

		private void sendDCM_Click(object sender, RoutedEventArgs e)
        {
			DcmHdr dh = (DcmHdr)this.dcmTree.SelectedItem;
			// A non-null oldVal marks an edited row; only the selected node's top-level rows are
			// checked before sending.
			foreach (DcmItem di in dh.dcmItems)
            {
				if (di.oldVal != null)
				{
					MessageBox.Show("DICOM files have been modified. Please save the files prior sending.");
					return;
				}
			}

			SendDCMWindow newWindow = new SendDCMWindow(this);
			newWindow.Owner = this;
			newWindow.Show();
			this.IsEnabled = false;
		}

		/// <summary>
		/// Refreshes the grid, resets currFile and disables the three buttons, then descends
		/// through first children to a node that has a file. Example: selecting a patient walks to
		/// its first study, first series and first image, and that image's file becomes currFile.
		/// </summary>
		private void dcmTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
			DcmHdr dh = (DcmHdr)e.NewValue;

            RefreshGrid(dh);
            currFile = null;
            sendDCM.IsEnabled = false;
            saveDCM.IsEnabled = false;
			reloadDCM.IsEnabled = false;

			if (dh == null)
				return;

			currFile = dh.dcmFile;

			if (currFile == null)
			{
				//it might not be the bottom node
				while (dh.dcmFile == null && dh.nodes != null && dh.nodes.Count() > 0)
					dh = dh.nodes[0];

                if (dh != null)
                {
					currFile = dh.dcmFile;
				}
			}

			if (currApp.readonlyMode == true)
				return;

			// dh may now be the descendant found above, so the buttons follow that node's rows.
			sendDCM.IsEnabled = (dh.dcmItems != null);
			saveDCM.IsEnabled = (dh.dcmItems != null);
			reloadDCM.IsEnabled = (dh.dcmItems != null);
		}

		/// <summary>
		/// Returns every loaded file whose dtFilter value equals currFile's, using ordinal string
		/// equality. Example: StudyInstanceUID gives all files of the selected node's study.
		/// currFile must be set by a prior selection.
		/// </summary>
		public List<DicomFile> GetDCMFiles(DicomTag dtFilter)
        {
			string filterValue = currFile.Dataset.Get<string>(dtFilter, 0);
			List<DicomFile> newFiles = new List<DicomFile>();
			foreach (var file in dcmFiles)
			{
				if (file.Dataset.Get<string>(dtFilter, 0) == filterValue)
				{
					newFiles.Add(file);
				}
			}
			return newFiles;
		}

		private void about_Click(object sender, RoutedEventArgs e)
        {
			AboutBox about = new AboutBox();
			// With hasOEM set, the branding word, logo and icon are removed before the box is
			// shown.
			if (hasOEM)
			{
				about.Text = about.Text.Replace("NorreDor ", "");
				about.logoPictureBox.Hide();
				about.Icon = null;
			}
			about.Show();

		}

		/// <summary>
		/// Searches items depth first by reference for dcmItem, descending into SQ rows. Along the
		/// way it copies each SQ row's tag, val, vr and desc into parentItem and into a one-element
		/// seq chain below it, clearing them when a branch fails. Example: row X inside top-level
		/// sequence S gives parentItem {S, seq [{X}]} and returns S. A top-level row gets its own
		/// fields copied and is returned itself.
		/// </summary>
		private DcmItem FindObject(List<DcmItem> items, DcmItem dcmItem, DcmItem parentItem)
        {
			DcmItem searchDcmItem = null;
			foreach (var item in items)
			{
				if ((object)item == (object)dcmItem)
				{
					parentItem.tag = item.tag;
					parentItem.val = item.val;
					parentItem.vr = item.vr;
					parentItem.desc = item.desc;
					searchDcmItem = item;
				}

				if (searchDcmItem == null && item.vr == "SQ")
				{
					//try to clone item
					parentItem.tag = item.tag;
					parentItem.val = item.val;
					parentItem.vr = item.vr;
					parentItem.desc = item.desc;
					
					//next loop set parentItem
					if (parentItem.seq == null)
					{
						parentItem.seq = new List<DcmItem>();
						parentItem.seq.Add (new DcmItem());
					}

					// The recursive call fills the next link of the chain; on success the
					// containing SQ row is returned instead of the inner match.
					searchDcmItem = FindObject(item.seq, dcmItem, parentItem.seq.ElementAt (0));
					if (searchDcmItem != null)
					{
						searchDcmItem = item;
					}
					else
					{
						parentItem.tag = "";
						parentItem.val = "";
						parentItem.vr = "";
						parentItem.desc = "";
					}
				}

				if (searchDcmItem != null)
				{
					break;
				}

			}
			return searchDcmItem;
		}

		/// <summary>
		/// Rejects an unchanged value, an edit to an SQ row, and an empty value for PatientID,
		/// PatientName, StudyDate, Modality or StudyDescription (with a message). Example: clearing
		/// PatientID shows the message and returns false, and the caller then restores the text.
		/// </summary>
		private bool AllowedValue(DcmItem di, string value)
        {
			//check if value changes
			if (string.Compare(di.val, value) == 0)
				return false;

			if (di.vr == "SQ")
				return false;

			DicomTag tag = DicomTag.Parse(di.tag);
			if (string.IsNullOrEmpty(value) && (tag == DicomTag.PatientID || tag == DicomTag.PatientName || tag == DicomTag.StudyDate || tag == DicomTag.Modality || tag == DicomTag.StudyDescription))
			{
				MessageBox.Show("Value cannot be empty for this tag.\nPlease enter a valid value.");
				return false;
			}


			return true;
		}

		private void dcmGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DcmItem dcmItem = (DcmItem)e.Row.Item;
            DicomTag dt = DicomTag.Parse (dcmItem.tag);

			// Only text-box editors are handled; other editing elements leave the row as it is.
			if (e.EditingElement.GetType() != typeof(System.Windows.Controls.TextBox))
				return;

			TextBox txtBox = (TextBox)e.EditingElement;
			string value = txtBox.Text;
			if (!AllowedValue(dcmItem, value))
			{
				// A rejected edit puts the row's current value back into the editor.
				txtBox.Text = dcmItem.val;
				return;
			}

			dcmGridUpdateGrid(value, dcmItem);
		}

		/// <summary>
		/// Picks the scope from the selected node's label before ": ". Patient, Study or Series
		/// updates all files sharing that key; any other label updates only currFile. For a single
		/// file, the grid refresh starts at the highest of up to three ancestors in a chain of only
		/// children. Example: image alone in its series, series alone in its study, study one of
		/// two → the refresh starts at the study.
		/// </summary>
		private void dcmGridUpdateGrid(string value, DcmItem dcmItem)
		{

			DicomTag dt = DicomTag.Parse(dcmItem.tag);

			DcmHdr dhTreeItem = ((DcmHdr)this.dcmTree.SelectedItem);
			String[] str = dhTreeItem.nodeText.Split(new[] { ": " }, StringSplitOptions.None);
			DcmItem itemFound = new DcmItem();
			// itemFound receives the sequence path to the edited row and is passed on as SQItem
			// below.
			DcmItem foundItem = FindObject(dhTreeItem.dcmItems, dcmItem, itemFound);

			if ((object)foundItem != (object)dcmItem)
			{
				if (foundItem.vr == "SQ")
				{
					DicomTag dtFoundItem = DicomTag.Parse(foundItem.tag);
				}
			}

			if (str[0] == "Patient")
			{
				UpdateGroup<string>(dt, value, DicomTag.PatientID, DicomVR.Parse(dcmItem.vr), itemFound);
			}
			else if (str[0] == "Study")
			{
				UpdateGroup<string>(dt, value, DicomTag.StudyInstanceUID, DicomVR.Parse(dcmItem.vr), itemFound);
			}
			else if (str[0] == "Series")
			{
				UpdateGroup<string>(dt, value, DicomTag.SeriesInstanceUID, DicomVR.Parse(dcmItem.vr), itemFound);
			}
			else
			{
				DcmItem.UpdateDcmItem<string>(currFile.Dataset, dt, value, DicomVR.Parse(dcmItem.vr), itemFound);

				//go up a level, may have been image selected
				DcmHdr dhParent = GetHdrParent(this.dcmTree, dhTreeItem);
				if (dhParent != null && dhParent.nodes.Count() == 1)
				{
					//
					//catch parent change also
					//
					DcmHdr dhParent2 = GetHdrParent(this.dcmTree, dhParent);
					if (dhParent2 != null && dhParent2.nodes.Count() == 1)
					{
						DcmHdr dhParent3 = GetHdrParent(this.dcmTree, dhParent2);
						if (dhParent3 != null && dhParent3.nodes.Count() == 1)
						{
							UpdateGridItems(dhParent3, value.ToString(), dt, itemFound);
						}
						else
						{
							UpdateGridItems(dhParent2, value.ToString(), dt, itemFound);
						}
					}
					else
					{
						UpdateGridItems(dhParent, value.ToString(), dt, itemFound);
					}
				}
				else
				{
					UpdateGridItems(dhTreeItem, value.ToString(), dt, itemFound);
				}
			}
		}

		
		private void dcmTree_Drop(object sender, DragEventArgs e)
		{
			// If the DataObject of the 'DragEventArgs' contains items with the file format.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				// Dropped paths take the same route as dialog picks, including DICOMDIR expansion
				// and conversion.
				string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
				LoadDcmFiles(filenames.ToList());
			}
		}

        /// <summary>
        /// Loading here instead of in the constructor means the tree is already rendered when
        /// ExpandAndSelectItem looks for containers.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
			//
			//Autoload .dcm file in mainwindow
			//
			if (currApp.filenames.Count() > 0)
			{
				LoadDcmFiles(currApp.filenames);
			}

			if (currApp.readonlyMode == true)
			{
				// Browsing stays enabled in read-only mode only when no startup files were given.
				if (currApp.filenames.Count() > 0)
				{
					//read-only, cannot add new files
					browseDCM.IsEnabled = false;
				}

				this.reloadDCM.IsEnabled = false;
				this.sendDCM.IsEnabled = false;
				this.saveDCM.IsEnabled = false;
				// The grid columns are locked here; nested grids are locked as they load in
				// dcmGrid_LoadingRowDetails.
				foreach (var item in dcmGrid.Columns)
				{
					item.SetValue(DataGridColumn.IsReadOnlyProperty, true);
				}
			}
		}

		/// <summary>
		/// Expands all ancestors of the 'item' and sets focus on it
		/// </summary>
		/// <param name="parentContainer"></param>
		/// <param name="itemToSelect"></param>
		/// <returns></returns>
		private static bool ExpandAndSelectItem(ItemsControl parentContainer, object itemToSelect)
		{
			//Expand all items at his level
			foreach (object item in parentContainer.Items)
			{
				TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (item == itemToSelect && currentContainer != null)
				{
					currentContainer.IsSelected = true;
					currentContainer.BringIntoView();
					currentContainer.Focus();
					return true;
				}
			}

			// Each child with children is expanded so its containers get generated, then searched
			// recursively. If the target is not under it, the child's earlier IsExpanded state is
			// restored. When containers are not ready, the search inside is deferred to Loaded and
			// this call moves on, so it can return false while the selection still happens later.
			foreach (object item in parentContainer.Items)
			{
				TreeViewItem currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (currentContainer!= null && currentContainer.Items.Count > 0)
				{
					bool expanded = currentContainer.IsExpanded;
					currentContainer.IsExpanded = true; //we have to expand it to generate its children
					if (currentContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
					{
						RoutedEventHandler eh = null;
						eh = delegate (object e, RoutedEventArgs p) 
						{
							if (currentContainer.IsLoaded)
							{
								ExpandAndSelectItem(currentContainer, itemToSelect);
								currentContainer.Loaded -= eh;
							}
						};
						currentContainer.Loaded += eh;
					}
					else if (!ExpandAndSelectItem(currentContainer, itemToSelect))
					{
						currentContainer.IsExpanded = expanded;
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the DcmHdr whose container directly holds child, searching depth first through
		/// generated containers. For a top-level item the tree's DataContext is the list, not a
		/// DcmHdr, so the result is null. A child under a container that was never generated is not
		/// found.
		/// </summary>
		private static DcmHdr GetHdrParent (ItemsControl parentContainer, object child)
        {
			if (parentContainer == null)
				return null;
			foreach (object item in parentContainer.Items)
			{
				if (item == child)
					return parentContainer.DataContext as DcmHdr;
			}

			DcmHdr result = null;
			foreach (object item in parentContainer.Items)
			{
				result = GetHdrParent(parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem, child);
				if (result != null)
					break;
			}

			return result;
		}

		private void dcmGrid_LoadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
			DataGrid parentgrid = sender as DataGrid;

			DataGrid grid = e.DetailsElement as DataGrid;

			if (grid == null)
				return;

			//First Color parent grid, then Child

			grid.RowBackground = parentgrid.RowBackground.Clone();
			grid.AlternatingRowBackground = parentgrid.AlternatingRowBackground.Clone();

			Color color = (Color) grid.RowBackground.GetValue(SolidColorBrush.ColorProperty);

			// Each nesting level is darker than its parent: 10 less red and green, 30 less blue.
			// Example: 240,240,255 becomes 230,230,225.
			color.R -= 10;
			color.G -= 10;
			color.B -= 30;

			grid.RowBackground.SetValue(SolidColorBrush.ColorProperty,color);

			color = (Color)grid.AlternatingRowBackground.GetValue(SolidColorBrush.ColorProperty);

			color.R -= 10;
			color.G -= 10;
			color.B -= 30;

			grid.AlternatingRowBackground.SetValue(SolidColorBrush.ColorProperty, color);

			// Nested grids are created on demand, so read-only mode has to lock their columns here
			// as well.
			if (currApp.readonlyMode == true)
			{
				foreach (var item in grid.Columns)
				{
					item.SetValue(DataGridColumn.IsReadOnlyProperty, true);
				}
			}
		}

		private void dcmGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
			// Whichever grid raised the event, main or nested, becomes the target of the
			// restore-value menu.
			currSQGrid = sender as DataGrid;
            DcmItem selectedItem = currSQGrid.SelectedItem as DcmItem;
			if (selectedItem != null && selectedItem.vr == "SQ")
            {
				//sometimes it's null..
				DataGridRow dgr = currSQGrid.ItemContainerGenerator.ContainerFromItem(selectedItem) as DataGridRow;
                if (dgr != null)
                {
                    dgr.DetailsVisibility = Visibility.Visible;
				}
			}

			if (currApp.readonlyMode == true)
				return;

			IList<DataGridCellInfo> dgCells = e.AddedCells;
			// Fewer than four added cells, such as a single-cell change, leaves the column's
			// read-only state as it was.
			if (dgCells.Count < 4)
				return;

			// The fourth cell's column, the same index MenuItem_RestoreVal writes oldVal into, is
			// locked for SQ rows and unlocked for any other row.
			DataGridCellInfo dgCell = dgCells[3];

			if (((DcmItem)dgCell.Item).vr == "SQ")
			{
				dgCell.Column.IsReadOnly = true;
			}
			else
			{
				dgCell.Column.IsReadOnly = false;
			}
		}

        private void dcmGrid_Initialized(object sender, EventArgs e)
        {
			// The wait cursor set while the grid initializes is cleared again in dcmGrid_Loaded.
			Mouse.OverrideCursor = Cursors.Wait;
        }

        private void dcmGrid_Loaded(object sender, RoutedEventArgs e)
        {
			Mouse.OverrideCursor = null;
		}

        private void dcmTree_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
			DependencyObject dep = e.OriginalSource as DependencyObject;

			// Walks up the visual tree from the clicked element to the TreeViewItem under the
			// mouse.
			while ((dep != null) && !(dep is TreeViewItem))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}

			TreeViewItem treeViewItemSelected = dep as TreeViewItem;
			if (treeViewItemSelected == null)
			{
				// A right-click off any tree item, or any right-click in read-only mode, is marked
				// handled and the handler stops there.
				e.Handled = true;
				return;
			}

			treeViewItemSelected.Focus();

			if (currApp.readonlyMode == true)
			{
				e.Handled = true;
				return;
			}
		}

		/// <summary>
		/// Searches depth first for the node of the file, comparing names and ignoring case.
		/// Without deleteItem, it returns that node or null. With deleteItem, it removes the node
		/// and returns the sibling now at its index, or the previous one if it was last, or null.
		/// It also removes any non-Image node it passes that has no children. Example: [A,B,C]
		/// minus C returns B; minus A returns B.
		/// </summary>
		private DcmHdr FindTreeItem(List<DcmHdr> parentHdr, DicomFile dcmFile_in, bool deleteItem = false)
        {
			DcmHdr dh = null;
			int hdrsIndex = -1;//no item in index = -1; root tree start search index = -1
			foreach (DcmHdr dcmHdr in parentHdr)
            {
				// Grouping nodes have no file, so only image nodes can match here.
				if (dcmHdr.dcmFile != null && dcmHdr.dcmFile.File.Name.Equals(dcmFile_in.File.Name, StringComparison.CurrentCultureIgnoreCase))
                {
					dh = dcmHdr;
					//
					//Get the parent level index for every item in tree
					//
					hdrsIndex = parentHdr.IndexOf(dh);
					break;
				}

				dh = FindTreeItem(dcmHdr.nodes, dcmFile_in, deleteItem);
				if (deleteItem && !dcmHdr.nodeText.StartsWith("Image: ", StringComparison.CurrentCultureIgnoreCase))
                {
					//require to remove node if top node is a Image
					//only remove image record of dcm file
					if (dcmHdr.nodes != null && dcmHdr.nodes.Count() == 0)
					{
						dh = dcmHdr;
						//
						//Get the parent level index for every item in tree
						//
						hdrsIndex = parentHdr.IndexOf(dh);
						break;
					}
				}

				if (dh != null)
					break;
			}

			if (deleteItem)
			{
				if (dh != null)
				{
					if (parentHdr.Remove(dh))
					{
						//need to correct index once dh removed, otherwise if list contains more than one dcmHdr
						//item selection will be changed after dch has been removed
						if (hdrsIndex >= parentHdr.Count())
							hdrsIndex = hdrsIndex - 1;
						DcmHdr dhResult = null;
						if (hdrsIndex >= 0)
						{
							//item in index
							dhResult = parentHdr[hdrsIndex];
						}
						dh = dhResult;
					}
				}
			}
			
			return dh;
		}

		private void MenuItem_Reload_Click(object sender, RoutedEventArgs e)
        {
			Mouse.OverrideCursor = Cursors.Wait;

			DcmHdr dh = (DcmHdr)this.dcmTree.SelectedItem;

			List<DicomFile> deleteDcmFiles;

			// The label prefix picks the files to reload: a whole patient, study or series through
			// GetDCMFiles, or just the image's own file.
			if (dh.nodeText.StartsWith("Patient: "))
			{
				deleteDcmFiles = GetDCMFiles(DicomTag.PatientID);
			}
			else if (dh.nodeText.StartsWith("Study: "))
			{
				deleteDcmFiles = GetDCMFiles(DicomTag.StudyInstanceUID);
			}
			else if (dh.nodeText.StartsWith("Series: "))
			{
				deleteDcmFiles = GetDCMFiles(DicomTag.SeriesInstanceUID);
			}
			else
			{
				deleteDcmFiles = new List<DicomFile>();
				deleteDcmFiles.Add(dh.dcmFile);
			}

			if (deleteDcmFiles == null || deleteDcmFiles.Count() == 0)
			{
				Mouse.OverrideCursor = null;
				return;
			}

			List<DcmHdr> items = this.dcmTree.ItemsSource as List<DcmHdr>;

			DicomFile dcmFileNew = null;
			foreach (DicomFile dcmFile in deleteDcmFiles)
			{
				dcmFileNew = DicomFile.Open(dcmFile.File.Name, FileReadOption.Default);
				int fileIndex = this.dcmFiles.IndexOf(dcmFile);
				// The new file takes the old one's index so dcmFiles keeps its order; a file not
				// found in dcmFiles is not added.
				if (fileIndex >= 0) this.dcmFiles[fileIndex] = dcmFileNew;
				FindTreeItem(items, dcmFile, true);
				// The old image node is removed first, then DcmHdr.InsertNode places the reopened
				// file in the tree.
				DcmHdr.InsertNode(dcmFileNew, items);
			}

			this.dcmTree.DataContext = items;
			SortTreeView(this.dcmTree);
			if (dcmFileNew != null)
			{
				// Without deleteItem this only looks up the node of the last reloaded file so it
				// can be selected.
				DcmHdr dhResult = FindTreeItem(items, dcmFileNew);
				ExpandAndSelectItem(this.dcmTree, dhResult);
			}

			Mouse.OverrideCursor = null;
		}

		private void MenuItem_Remove_Click(object sender, RoutedEventArgs e)
        {
			Mouse.OverrideCursor = Cursors.Wait;

			DcmHdr dh = (DcmHdr)this.dcmTree.SelectedItem;

			List<DicomFile> deleteDcmFiles;

			if (dh.nodeText.StartsWith("Patient: "))
			{
				deleteDcmFiles = GetDCMFiles(DicomTag.PatientID);
			}
			else if (dh.nodeText.StartsWith("Study: "))
			{
				deleteDcmFiles = GetDCMFiles(DicomTag.StudyInstanceUID);
			}
			else if (dh.nodeText.StartsWith("Series: "))
			{
				deleteDcmFiles = GetDCMFiles(DicomTag.SeriesInstanceUID);
			}
			else
			{
				deleteDcmFiles = new List<DicomFile>();
				deleteDcmFiles.Add (dh.dcmFile);
			}


			List<DcmHdr> items = this.dcmTree.ItemsSource as List<DcmHdr>;

			DcmHdr dhResult = null;
			foreach (DicomFile dcmFile in deleteDcmFiles)
			{
				// Each removal returns a neighbouring node; the result of the last file's removal
				// becomes the new selection.
				dhResult = FindTreeItem(items, dcmFile, true);
				this.dcmFiles.Remove(dcmFile);
			}

			this.dcmTree.DataContext = items;
			SortTreeView(this.dcmTree);
			if (dhResult != null)
				ExpandAndSelectItem(this.dcmTree, dhResult);

			Mouse.OverrideCursor = null;
		}

        private void MenuItem_RestoreVal_Click(object sender, RoutedEventArgs e)
        {
            // currSQGrid must already be set by an earlier selection or right-click in a grid.
            DcmItem selectedItem = currSQGrid.SelectedItem as DcmItem;
			if (selectedItem == null)
				return;

			DataGridRow targetRow = currSQGrid.ItemContainerGenerator.ContainerFromItem(selectedItem) as DataGridRow;
			// Column index 3 is written directly so the cell shows the restored text before the
			// refresh.
			TextBlock targetCell = currSQGrid.Columns[3].GetCellContent(targetRow) as TextBlock;
			if (targetCell == null)
            {
				return;
            }

			targetCell.Text = selectedItem.oldVal;
			// The value is copied first because the update below may clear selectedItem.oldVal
			// once val matches it again.
			string oldValsTemp = selectedItem.oldVal;
			selectedItem.val = selectedItem.oldVal;
			// Routing through dcmGridUpdateGrid writes the restored value to the datasets and to
			// the other nodes, as an edit would.
			dcmGridUpdateGrid(oldValsTemp, selectedItem);
			selectedItem.oldVal = null;
			currSQGrid.Items.Refresh();
		}

        private void dcmGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
			DependencyObject dep = e.OriginalSource as DependencyObject;

			// Walks up from the clicked element to the row's ItemsPresenter, which works for rows
			// in nested grids as well.
			while ((dep != null) && !(dep is System.Windows.Controls.ItemsPresenter))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}

			ItemsPresenter itpSelected = dep as ItemsPresenter;
			if (itpSelected == null)
			{
				e.Handled = true;
				return;
			}

			itpSelected.Focus();

			DataGridCellsPresenter cellsPresenter = itpSelected.TemplatedParent as DataGridCellsPresenter;
			DcmItem context = itpSelected.DataContext as DcmItem;
			if (cellsPresenter == null || context == null)
			{
				e.Handled = true;
				return;
			}

			// The row's owning grid is read through the non-public DataGridOwner property, because
			// the click may land in a nested grid rather than the sender.
			currSQGrid = cellsPresenter.GetType().GetProperty("DataGridOwner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cellsPresenter, null) as DataGrid;
			if (currSQGrid == null)
			{
				e.Handled = true;
				return;
			}

			DataGridRow dgr = currSQGrid.ItemContainerGenerator.ContainerFromItem(context) as DataGridRow;
			if (dgr != null)
			{
				dgr.IsSelected = true;
				dgr.Focus();
			}

			if (currApp.readonlyMode == true)
			{
				e.Handled = true;
				return;
			}

			// Rows without oldVal have nothing to restore, so the event is marked handled.
			if (string.IsNullOrEmpty(context.oldVal))
			{
				e.Handled = true;
				return;
			}
        }

        private void dcmGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
			DependencyObject dep = e.OriginalSource as DependencyObject;

			while ((dep != null) && !(dep is ItemsPresenter))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}

			ItemsPresenter itpSelected = dep as ItemsPresenter;
			if (itpSelected == null)
				return;

			DcmItem dcmItem = itpSelected.DataContext as DcmItem;
			// Only SQ rows react to a double-click; any other row's event is marked handled.
			if (dcmItem == null || dcmItem.vr != "SQ")
            {
				e.Handled = true;
				return;
            }

			currSQGrid = sender as DataGrid;
			DataGridRow dgRow = currSQGrid.ItemContainerGenerator.ContainerFromItem (dcmItem) as DataGridRow;
            if (dgRow == null)
            {
				e.Handled = true;
				return;
			}

			// Row details start collapsed, so the first double-click shows the nested grid and the
			// next one hides it.
			if (dgRow.DetailsVisibility == Visibility.Collapsed)
			{
				//Collapsed it's always Collapsed at first 
				dgRow.DetailsVisibility = Visibility.Visible;
				e.Handled = true;
				return;
			}
			else if (dgRow.DetailsVisibility == Visibility.Visible)
			{
				dgRow.DetailsVisibility = Visibility.Collapsed;
				e.Handled = true;
				return;
			}
		}

    }
}
