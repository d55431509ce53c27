/*
 * An ordered list of sheets. Add appends a new, empty worksheet with the given name and returns
 * it.
 */
using System.Collections.Generic;

namespace OfficeOpenXml
{
    public class ExcelWorksheets
    {
        private readonly List<ExcelWorksheet> _worksheets = new List<ExcelWorksheet>();

        public ExcelWorksheet Add(string name)
        {
            var worksheet = new ExcelWorksheet(name);
            _worksheets.Add(worksheet);
            return worksheet;
        }
    }
}
