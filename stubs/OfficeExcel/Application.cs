// Stand-in for the Microsoft Excel interop types (Microsoft.Office.Interop.Excel), which can't be
// had here: the shapes the audit export uses. Excel is started by its CLSID after the CSV file is
// written; with no Excel installed that fails, and the export tells the user that Excel is missing.
namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }

        bool Visible { get; set; }
    }

    public interface Workbooks
    {
        void OpenText(string Filename, object Origin, object StartRow, object DataType, XlTextQualifier TextQualifier, object ConsecutiveDelimiter, object Tab, object Semicolon, object Comma);
    }

    public enum XlTextParsingType
    {
        xlDelimited = 1
    }

    public enum XlTextQualifier
    {
        xlTextQualifierNone = -4142
    }
}
