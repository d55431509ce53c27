/*
 * Per-column flag, cached by ExcelWorksheet.Column so settings made through it persist.
 */
namespace OfficeOpenXml
{
    public class ExcelColumn
    {
        public bool Hidden { get; set; }
    }
}
