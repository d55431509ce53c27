using System;

namespace OfficeOpenXml
{
    /// <summary>
    /// An in-memory workbook; nothing is read from or written to a file.
    /// </summary>
    public class ExcelPackage : IDisposable
    {
        private readonly ExcelWorkbook _workbook = new ExcelWorkbook();

        public ExcelWorkbook Workbook { get { return _workbook; } }

        public void Dispose()
        {
        }
    }
}
