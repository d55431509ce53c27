/*
 * Per-row flag, cached by ExcelWorksheet.Row so settings made through it persist.
 */
namespace OfficeOpenXml
{
    public class ExcelRow
    {
        public bool Hidden { get; set; }
    }
}
