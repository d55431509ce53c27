/*
 * Turns spreadsheet addresses such as "B2:D5" into four bounds and tests whether a cell lies
 * inside them. The string constructor splits on the colon and passes each end to ParseCell, which
 * reads the column letters as a number and uses a default row when the digits are missing.
 */
using System;
using System.Text.RegularExpressions;

namespace OfficeOpenXml
{
    /// <summary>
    /// A block of cells with 1-based, inclusive bounds.
    /// </summary>
    public class ExcelAddressBase
    {
        /// <summary>
        /// Sheet limits. MaxRows is also the to-row for an end without digits, and both limits
        /// bound ExcelWorksheet.Cells.
        /// </summary>
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private static readonly Regex CellPattern = new Regex("^([A-Za-z]+)([0-9]*)$");

        internal int _fromRow;
        internal int _fromCol;
        internal int _toRow;
        internal int _toCol;

        internal ExcelAddressBase(int fromRow, int fromCol, int toRow, int toCol)
        {
            _fromRow = fromRow;
            _fromCol = fromCol;
            _toRow = toRow;
            _toCol = toCol;
        }

        /// <summary>
        /// Reads "A1", "A1:C3" or whole columns such as "B:D", which run over every row.
        /// </summary>
        internal ExcelAddressBase(string address)
        {
            // With no colon there is one part, so both ends parse it: "C4" gives 4,3 to 4,3, and
            // "C" gives rows 1 to MaxRows.
            var parts = address.Split(':');
            ParseCell(parts[0], out _fromRow, out _fromCol, 1);
            ParseCell(parts[parts.Length - 1], out _toRow, out _toCol, MaxRows);
        }

        public ExcelCellAddress Start { get { return new ExcelCellAddress(_fromRow, _fromCol); } }
        public ExcelCellAddress End { get { return new ExcelCellAddress(_toRow, _toCol); } }

        internal bool Covers(int row, int col)
        {
            return row >= _fromRow && row <= _toRow && col >= _fromCol && col <= _toCol;
        }

        private static void ParseCell(string cell, out int row, out int col, int rowIfMissing)
        {
            var match = CellPattern.Match(cell.Trim());
            if (!match.Success)
            {
                throw new ArgumentException("Invalid address: " + cell);
            }
            col = 0;
            foreach (var letter in match.Groups[1].Value.ToUpperInvariant())
            {
                // Bijective base 26, so "AB" is 1*26 + 2 = 28.
                col = col * 26 + (letter - 'A' + 1);
            }
            // Empty digits take rowIfMissing. A digit run too large for int makes int.Parse throw.
            row = match.Groups[2].Value.Length == 0 ? rowIfMissing : int.Parse(match.Groups[2].Value);
        }
    }
}
