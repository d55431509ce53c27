/*
 * Holds the workbook's sheet collection, which is created with the workbook and never replaced.
 */
namespace OfficeOpenXml
{
    public class ExcelWorkbook
    {
        private readonly ExcelWorksheets _worksheets = new ExcelWorksheets();

        public ExcelWorksheets Worksheets { get { return _worksheets; } }
    }
}
