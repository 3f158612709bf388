/*
 * Shows report templates in a tree, grouped by facility and section, and lets the user open,
 * delete or reorder them. Loading reads the template index and keeps a snapshot copy of it in
 * listSave. Drag-and-drop changes the live list, Cancel rebuilds the live list from the snapshot,
 * and Save takes a fresh snapshot, writes it out as an INI-style index and uploads it. Editing
 * first saves any pending reorder, then uses an autosaved copy or downloads the template into the
 * temp folder and passes its path to NotifyClose. Whether a reorder is pending is judged by
 * whether the Cancel button is visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using Infragistics.Controls.Menus;
using Infragistics.DragDrop;

using SyroTec.Common;
using SyroTec.Settings;
using static SyroTec.Utils.JalmetixQRC;
using SyroTec.Utils;
using ObleRix.Data;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for SRIselectionPage.xaml
    /// </summary>
    public partial class SRIselectionPage : Page
    {
        /// <summary>
        /// Called when a template is opened, with the working file path in the temp folder, the
        /// loaded script collection and the chosen entry.
        /// </summary>
        public Action<string, ReadSRIScript, scriptIni> NotifyClose;
        /// <summary>
        /// Receives status text for the host; an empty string clears the message about a changed
        /// order.
        /// </summary>
        public Action<string> UpdateInfo;

        /// <summary>
        /// Passed on to ReadSRIScript, the upload and the download so that each of them uses the
        /// same source.
        /// </summary>
        public string Source { get; set; }

        private ReadSRIScript SRIscripts;
        /// <summary>
        /// Snapshot of the facility lists, taken when the page loads and after each save, that
        /// Cancel restores from and SaveToString serializes.
        /// </summary>
        public List<SRIFacilityScript> listSave;

        public SRIselectionPage()
        {
            this.InitializeComponent();
            // Starts empty rather than null, so Loaded can pass it on even if the host never sets
            // it.
            Source = string.Empty;
        }

        private void SRIselectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            string err = string.Empty;
            // On failure the reader reports through err; the page then shows the message and
            // leaves the tree with no items.
            SRIscripts = new ReadSRIScript(settings.OWNER, ref err, Source);
            if (!string.IsNullOrEmpty(err))
            {
                MessageBox.Show(err, "Unable to Find Templates");
                return;
            }
            // Taken before the tree is bound, so a later Cancel can undo any drags made from this
            // point.
            listSave = SRIscripts.SaveCopy();
            selectionTree.ItemsSource = SRIscripts.ListScripts;
            this.CnclReorderMode.Visibility = Visibility.Hidden;
            this.SaveReorderMode.Visibility = Visibility.Hidden;
        }

        private void selectionTree_ActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
            if (e == null || e.NewActiveTreeNode == null)
                return;
            // Facility and section nodes carry other data, so Edit and Delete are turned off while
            // one of them is active.
            if (!(e.NewActiveTreeNode.Data is scriptIni))
            {
                this.EditScript.IsEnabled = false;
                this.DeleteScript.IsEnabled = false;
                return;
            }

            // The buttons are only turned on in single-selection mode; in other modes they keep
            // their current state.
            if (selectionTree.SelectionSettings.NodeSelection == TreeSelectionType.Single)
            {
                this.EditScript.IsEnabled = true;
                this.DeleteScript.IsEnabled = true;
            }
        }

        private bool RestoreAutoSaveFile(scriptIni sini)
        {
            // The autosave sits next to the working copy as TEMPPATH + inifile + ".autosave".
            string autosavefile = settings.TEMPPATH + sini.inifile + ".autosave";
            if (System.IO.File.Exists(autosavefile))
            {
                if (MessageBox.Show(Functions.GetString("resAutoSaveFound"), Functions.GetString("resAutoSaveFoundCaption"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Overwrites the working copy, so the editor opens the autosaved content and
                    // no download happens.
                    System.IO.File.Copy(autosavefile, settings.TEMPPATH + sini.inifile, true);
                    return true;
                }
                else
                {
                    try
                    {
                        // Declining discards the autosave, and a failed delete is ignored, so the
                        // caller simply goes on to download.
                        System.IO.File.Delete(autosavefile);
                    }
                    catch 
                    { }
                }
            }
            return false;
        }

        private void selectionTree_NodeDraggingStart(object sender, Infragistics.DragDrop.DragDropStartEventArgs e)
        {
            XamDataTree tree = sender as XamDataTree;
            // Only template nodes can be dragged; grouping nodes cancel the drag.
            if (!((sender as XamDataTree).ActiveDataItem is scriptIni))
            {
                e.Cancel = true;
            }

            scriptIni sini = tree.ActiveDataItem as scriptIni;
            // Templates whose file name starts with "srwip_" (checked case-insensitively) can't be
            // dragged either.
            if (sini != null && sini.inifile.StartsWith("srwip_", StringComparison.CurrentCultureIgnoreCase))
            {
                e.Cancel = true;
            }
        }

        private void selectionTree_NodeDragDrop(object sender, Infragistics.Controls.Menus.TreeDropEventArgs e)
        {
            var dragSource = e.DragDropEventArgs.DragSource as XamDataTreeNodeControl;
            var dropTarget = e.DragDropEventArgs.DropTarget as XamDataTreeNodeControl;

            // Drops onto the node itself, onto a non-node target or between non-template nodes are
            // marked handled, so the tree applies no move.
            if (dragSource != dropTarget && dragSource != null && dragSource.Node != null && dropTarget != null && dropTarget.Node != null)
            {
                if (dragSource.Node.Data is scriptIni && dropTarget.Node.Data is scriptIni)
                {
                    scriptIni sini0 = (scriptIni)dragSource.Node.Data;
                    scriptIni sini1 = (scriptIni)dropTarget.Node.Data;
                    if (sini1.section == "Unpublished Local Templates")
                    {
                        e.Handled = true;
                        MessageBox.Show("Moving template to Unpublished Local Templates is not supported.", "SrDesigner Reorder");
                        return;
                    }
                    if (sini0.facility != sini1.facility)
                    {
                        e.Handled = true;
                        MessageBox.Show("Moving template to a different Facility is not supported.", "SrDesigner Reorder");
                        return;
                    }
                    // Moving the entry under the target's parent is what changes the order that
                    // Save later writes out.
                    sini0._parent = sini1._parent;
                    // Once visible, this button marks a pending reorder; EditScript_Click and the
                    // Unloaded handler check it and save before continuing.
                    this.CnclReorderMode.Visibility = Visibility.Visible;
                    if (UpdateInfo != null)
                        UpdateInfo("Templates Order is changed");
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void CnclReorderMode_Click(object sender, RoutedEventArgs e)
        {
            this.CnclReorderMode.Visibility = Visibility.Hidden;
            this.SaveReorderMode.Visibility = Visibility.Hidden;
            if (UpdateInfo != null)
                UpdateInfo(string.Empty);

            if (listSave != null)
            {
                SRIscripts.ListScripts.Clear();
                foreach (SRIFacilityScript sri in listSave)
                {
                    // Each facility is copied again, so listSave stays unchanged and can be
                    // restored more than once.
                    SRIscripts.ListScripts.Add(sri.SaveCopy());
                }
            }
        }

        private string SaveToString()
        {
            // A comment line with the save time heads the file, for example "# SRDesigner
            // Autosaved on 20240101 09:30".
            string autosave = "# SRDesigner Autosaved on " + DateTime.Now.ToString("yyyyMMdd HH:mm");

            StringBuilder sb = new StringBuilder(autosave);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            List<string> alltypes = new List<string>();
            int idx = 1;
            // First pass: collects each section name once, in first-seen order across all
            // facilities, skipping empty sections and the unpublished local section; it also lists
            // each facility other than empty or "General".
            foreach (var v in listSave)
            {
                foreach (var t in v.srTypes)
                {
                    if (t.inicontents.Count == 0)
                    {
                        continue;
                    }
                    if (t.section == "Unpublished Local Templates")
                    {
                        continue;
                    }
                    if (alltypes.Contains(t.section))
                    {
                        continue;
                    }
                    alltypes.Add(t.section);
                }

                if (!string.IsNullOrEmpty(v.facility) && v.facility != "General")
                {
                    // idx counts the facilities that were written, so the "[Facilities]" header is
                    // emitted only once, before the first of them.
                    if (idx == 1)
                    {
                        // export all facilities line
                        sb.Append("[Facilities]");
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(v.facility);
                    sb.Append(Environment.NewLine);
                    idx++;
                }
            }

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("[ReportType]");
            sb.Append(Environment.NewLine);
            // The report types are numbered again from 1 with three digits, for example "001=Lab",
            // "002=Radiology".
            idx = 1;
            foreach (string s in alltypes)
            {
                sb.Append(string.Format("{0:D3}={1}", idx, s));
                sb.Append(Environment.NewLine);
                idx++;
            }
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            // Second pass: one block per non-empty section per facility. For facility "North" and
            // section "Lab" the header is "[North^Lab]", followed by lines such as
            // "001=a.ini|Chest" in list order.
            foreach (var v in listSave)
            {
                foreach (var t in v.srTypes)
                {
                    if (t._inicontents.Count == 0)
                        continue;
                    else if (t.section == "Unpublished Local Templates")
                        continue;

                    string section = t.section;
                    if (!string.IsNullOrEmpty(v.facility) && v.facility != "General")
                    {
                        section = v.facility + "^" + section;
                    }
                    sb.Append(string.Format("[{0}]", section));
                    sb.Append(Environment.NewLine);
                    idx = 1;
                    foreach (var p in t._inicontents)
                    {
                        sb.Append(string.Format("{0:D3}={1}|{2}", idx, p.inifile, p.description));
                        sb.Append(Environment.NewLine);
                        idx++;
                    }
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        public void SaveReorderMode_Click(object sender, RoutedEventArgs e)
        {
            // Clears the selection before the list is snapshotted and saved.
            this.selectionTree.SelectedDataItems = null;
            this.CnclReorderMode.Visibility = Visibility.Hidden;
            this.SaveReorderMode.Visibility = Visibility.Hidden;
            if (listSave != null)
            {
                listSave.Clear();
            }
            // The new snapshot becomes the baseline for later Cancel clicks and is what
            // SaveToString writes; the keys are set in the live list only after the copy is taken.
            listSave = SRIscripts.SaveCopy();
            SRIscripts.SetKeysInListOrder();

            string savedata = SaveToString();
            try
            {
                // Writes the full index to a ".new" file first, so the current file is untouched
                // if writing fails.
                string ININewFile = settings.TEMPPATH + ReadSRIScript.JalmetixSRIScripts + ".new";
                using (FileStream fs = File.Open(ININewFile, System.IO.FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(savedata);
                    }
                }

                string backupfile = settings.TEMPPATH + ReadSRIScript.JalmetixSRIScripts + ".save";
                string ININewFileName = settings.TEMPPATH + ReadSRIScript.JalmetixSRIScripts;
                // The current file becomes the .save backup before the .new file takes its name.
                // A .save file left by an earlier save whose upload failed is removed first, as
                // File.Move does not overwrite.
                if (File.Exists(backupfile))
                {
                    File.SetAttributes(backupfile, System.IO.FileAttributes.Normal);
                    File.Delete(backupfile);
                }
                // Requires the current index file to exist; if it doesn't, File.Move throws, and
                // the catch below reports it before the upload.
                File.Move(ININewFileName, backupfile);
                File.Move(ININewFile, ININewFileName);

                // Runs after the files are swapped and before the upload, once the index on disk
                // has changed.
                ReadWriteINIfile.Clear();
                // The ".save" backup is removed only after a successful upload; if the upload
                // fails, it stays in the temp folder.
                if (GetSetSettingfile.UploadFile(settings.TEMPPATH, ReadSRIScript.JalmetixSRIScripts, settings.OWNER, Source))
                {
                    File.SetAttributes(backupfile, System.IO.FileAttributes.Normal);
                    File.Delete(backupfile);
                }
            }
            catch (Exception exc1)
            {
                // Any I/O or upload exception is shown to the user, and the page stays as it is
                // with the buttons already hidden.
                string msg = exc1.Message;
                MessageBox.Show("Exception: " + msg);
                return;
            }

        }

        private void DeleteScript_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectionTree.ActiveNode == null)
                return;

            if (!(selectionTree.ActiveNode.Data is scriptIni))
                return;

            scriptIni sini = this.selectionTree.ActiveNode.Data as scriptIni;
            // Asks the user to confirm before anything is removed from the list or from storage.
            frmDialog dialog = new frmDialog("Are you sure you want to delete " + sini.inifile + " ?", "", false, false, true, "Yes", "No", "");
            dialog.ShowDialog();
            if (!dialog.IsOK)
            {
                return;
            }

            if (listSave != null)
            {
                // The snapshot is emptied because SaveReorderMode_Click at the end replaces it
                // with a copy that no longer holds the deleted template.
                listSave.Clear();
            }

            foreach (var scriptlist in SRIscripts.ListScripts)
            {
                // The chosen template itself is looked for in each facility in turn, so a file of
                // the same name and type in another facility stays.
                var typelist = scriptlist.srTypes.FirstOrDefault(t => { return t.inicontents.Contains(sini); });
                if (typelist == null)
                {
                    continue;
                }

                var scriptini = typelist.inicontents.FirstOrDefault(s => { return s == sini; });
                if (scriptini == null)
                {
                    continue;
                }

                typelist.inicontents.Remove(scriptini);
                // A section left with no templates is dropped, so it doesn't appear in the tree or
                // in the saved index.
                if (typelist.inicontents.Count == 0)
                    scriptlist.srTypes.Remove(typelist);

                string ownerpath = settings.OWNER;
                // Server paths are OWNER for "General" or for an empty facility, and
                // OWNER\facility otherwise, for example OWNER\North.
                if (!string.IsNullOrEmpty(scriptlist.facility) && scriptlist.facility != "General")
                {
                    ownerpath = ownerpath + @"\" + scriptlist.facility;
                }

                // Unpublished local templates exist only as files under SrwipPath, so only that
                // local file is deleted and the server is not called.
                if (typelist.section == "Unpublished Local Templates")
                {
                    if (string.IsNullOrEmpty(ReadSRIScript.SrwipPath))
                        break;

                    File.Delete(System.IO.Path.Combine(ReadSRIScript.SrwipPath, sini.inifile));
                    break;
                }

                var dbh = settings.Hhandle;
                // Whatever result comes back, the loop ends here, so at most one facility is
                // changed per delete.
                int res = ExternFunctions.pqr_DeleteVirtualFolderFile(dbh.GetHandle, sini.inifile, ownerpath, ReadSRIScript.JalmetixSRIvirtualFolder);
                if (res >= 0)
                {
                    break;
                }

                break;
            }

            // Rewrites and uploads the index even when no matching entry was found, so the stored
            // order always matches the list.
            SaveReorderMode_Click(this, e);

        }

        private void EditScript_Click(object sender, RoutedEventArgs e)
        {
            if (this.selectionTree.ActiveNode == null)
                return;

            if (!(selectionTree.ActiveNode.Data is scriptIni))
                return;

            if (this.CnclReorderMode.Visibility == Visibility.Visible)
            {
                // A pending reorder is saved before the editor opens, so it isn't lost when the
                // page is left.
                SaveReorderMode_Click(this, e);
            }

            scriptIni sini = (scriptIni)selectionTree.ActiveNode.Data;
            string error = string.Empty;
            bool restore = RestoreAutoSaveFile(sini);
            if (!restore)
            {
                if (System.IO.File.Exists(settings.TEMPPATH + sini.inifile))
                {
                    // Clears attributes such as read-only first, because File.Delete fails on a
                    // read-only file; a stale working copy then can't stand in for the download.
                    System.IO.File.SetAttributes(settings.TEMPPATH + sini.inifile, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(settings.TEMPPATH + sini.inifile);
                }
                string ownerpath = settings.OWNER;
                if (!string.IsNullOrEmpty(sini.facility) && sini.facility != "General")
                {
                    ownerpath = ownerpath + @"\" + sini.facility;
                }
                // Uses the same owner and facility path rule as the delete; on failure, error
                // holds the message shown below.
                restore = GetSetSettingfile.DownloadFile(ownerpath, sini.inifile, settings.TEMPPATH, ref error, Source);
            }
            if (!restore)
            {
                MessageBox.Show(error, "Cannot download the profile from server! ");
                return;
            }

            // Reached only with a working file in place, either from the restored autosave or from
            // the download.
            NotifyClose(settings.TEMPPATH + sini.inifile, this.SRIscripts, sini);
        }

        private void selectionTree_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.selectionTree.Nodes == null)
                return;

            // Collapses the second-level nodes under each top-level node; when there is a single
            // top-level node, the loop ends after it.
            foreach (XamDataTreeNode dtn in this.selectionTree.Nodes)
            {
                if (dtn.Nodes != null)
                {
                    foreach (XamDataTreeNode sdtn in dtn.Nodes)
                    {
                        sdtn.IsExpanded = false;
                    }
                }
                if (this.selectionTree.Nodes.Count < 2)
                    break;
            }
        }

        private void selectionTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click works like the Edit button, but only in single-selection mode.
            if (selectionTree.SelectionSettings.NodeSelection == TreeSelectionType.Single)
            {
                EditScript_Click(sender, new RoutedEventArgs());
            }
        }
        private void selectionTree_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender != null && sender is XamDataTree)
                {
                    XamDataTreeNode node = (sender as XamDataTree).ActiveNode;
                    // A left click on a grouping node opens or closes it and deselects it, so a
                    // group can't stay selected as a target for Edit or Delete.
                    if (node != null && !(node.Data is scriptIni))
                    {
                        node.IsExpanded = !node.IsExpanded;
                        node.IsSelected = false;
                    }
                }
            }
        }

        private void SRIselectionPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // A pending reorder is saved automatically when the page unloads, so navigating away
            // doesn't discard it.
            if (this.CnclReorderMode.Visibility == Visibility.Visible)
            {
                SaveReorderMode_Click(this, e);
            }
        }

    }
}
