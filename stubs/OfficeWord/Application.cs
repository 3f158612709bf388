// Stand-in for the Microsoft Word interop types (Microsoft.Office.Interop.Word), which can't be had
// here: the shapes the reading panel uses. Word is started by its ProgID; with no Word installed
// that fails, and the panel tells the user that Word is missing.
namespace Microsoft.Office.Interop.Word
{
    public interface Application
    {
        bool Visible { get; set; }

        Documents Documents { get; }
    }

    public interface Documents
    {
        object Open(object FileName);
    }
}
