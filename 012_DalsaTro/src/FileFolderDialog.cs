using System.IO;
using System.Windows.Forms;

namespace DalsaTro
{
    /// <summary>
    /// Picks a file, several files, a DICOMDIR or a folder in one open dialog: a folder is chosen
    /// by opening it and pressing Open on the "Folder Selection." placeholder name.
    /// </summary>
    public class FileFolderDialog
    {
        private const string FolderPlaceholder = "Folder Selection.";

        // The chosen file or folder (the folder of the first file when several were chosen).
        public string SelectedPath { get; set; }

        // The chosen files joined with ';', or null when a single file or a folder was chosen.
        public string SelectedPaths { get; private set; }

        public DialogResult ShowDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Select files, a DICOMDIR or a folder";
                dialog.Filter = "All files (*.*)|*.*";
                dialog.Multiselect = true;
                dialog.ValidateNames = false;
                dialog.CheckFileExists = false;
                dialog.CheckPathExists = true;
                dialog.FileName = FolderPlaceholder;
                if (!string.IsNullOrEmpty(SelectedPath) && Directory.Exists(SelectedPath))
                    dialog.InitialDirectory = SelectedPath;

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    if (dialog.FileNames.Length > 1)
                    {
                        SelectedPaths = string.Join(";", dialog.FileNames);
                        SelectedPath = Path.GetDirectoryName(dialog.FileNames[0]);
                    }
                    else
                    {
                        SelectedPaths = null;
                        SelectedPath = File.Exists(dialog.FileName) ? dialog.FileName : Path.GetDirectoryName(dialog.FileName);
                    }
                }
                return result;
            }
        }
    }
}
