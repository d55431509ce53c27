/*
 * A row and column pair, read-only from outside, built by ExcelAddressBase.Start and End.
 */
namespace OfficeOpenXml
{
    public class ExcelCellAddress
    {
        public ExcelCellAddress(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
    }
}
