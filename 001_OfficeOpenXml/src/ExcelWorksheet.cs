/*
 * Keeps one sheet's state in memory: cell values in a dictionary keyed by row and column, row and
 * column objects made on first request, and a list of style settings. ExcelRange works through
 * GetValue, SetValue, GetStyleValue and SetStyleValue. A style is resolved at read time by
 * scanning the list backwards.
 */
using System;
using System.Collections.Generic;

namespace OfficeOpenXml
{
    public class ExcelWorksheet
    {
        /// <summary>
        /// Only non-null values are stored, so Count and Keys cover exactly the filled cells.
        /// </summary>
        private readonly Dictionary<(int Row, int Col), object> _values = new Dictionary<(int Row, int Col), object>();
        private readonly Dictionary<int, ExcelRow> _rows = new Dictionary<int, ExcelRow>();
        private readonly Dictionary<int, ExcelColumn> _columns = new Dictionary<int, ExcelColumn>();

        // Style settings in the order they were made; a cell takes the last one that covers it, so
        // whole-column settings reach cells written later without a cell being made for each row.
        private readonly List<(ExcelAddressBase Address, string Key, object Value)> _styles = new List<(ExcelAddressBase Address, string Key, object Value)>();

        internal ExcelWorksheet(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ExcelRange Cells
        {
            // Builds a new range from A1 to row 1048576, column 16384 on each call.
            get { return new ExcelRange(this, 1, 1, ExcelAddressBase.MaxRows, ExcelAddressBase.MaxColumns); }
        }

        /// <summary>
        /// The smallest block holding every cell with a value; null on an empty sheet.
        /// </summary>
        public ExcelAddressBase Dimension
        {
            get
            {
                if (_values.Count == 0)
                {
                    return null;
                }
                // For example, values at (2,3) and (5,1) give rows 2 to 5 and columns 1 to 3.
                int fromRow = int.MaxValue, fromCol = int.MaxValue, toRow = 0, toCol = 0;
                foreach (var cell in _values.Keys)
                {
                    fromRow = Math.Min(fromRow, cell.Row);
                    fromCol = Math.Min(fromCol, cell.Col);
                    toRow = Math.Max(toRow, cell.Row);
                    toCol = Math.Max(toCol, cell.Col);
                }
                return new ExcelAddressBase(fromRow, fromCol, toRow, toCol);
            }
        }

        public ExcelRow Row(int row)
        {
            // The object is created once and cached, so a Hidden value set on it is seen on later
            // calls.
            if (!_rows.TryGetValue(row, out var excelRow))
            {
                excelRow = new ExcelRow();
                _rows.Add(row, excelRow);
            }
            return excelRow;
        }

        public ExcelColumn Column(int col)
        {
            if (!_columns.TryGetValue(col, out var excelColumn))
            {
                excelColumn = new ExcelColumn();
                _columns.Add(col, excelColumn);
            }
            return excelColumn;
        }

        internal object GetValue(int row, int col)
        {
            return _values.TryGetValue((row, col), out var value) ? value : null;
        }

        internal void SetValue(int row, int col, object value)
        {
            if (value == null)
            {
                _values.Remove((row, col));
            }
            else
            {
                _values[(row, col)] = value;
            }
        }

        internal T GetStyleValue<T>(int row, int col, string key, T defaultValue)
        {
            // Newest first: after Cells["A:A"] is set Bold true and then A1 Bold false, A1 reads
            // false and A2 still reads true.
            for (int i = _styles.Count - 1; i >= 0; i--)
            {
                if (_styles[i].Key == key && _styles[i].Address.Covers(row, col))
                {
                    // The stored object is cast to T, so a value stored as another type throws
                    // InvalidCastException.
                    return (T)_styles[i].Value;
                }
            }
            return defaultValue;
        }

        internal void SetStyleValue(ExcelAddressBase address, string key, object value)
        {
            // Appends even when the same key and address were set before. The list only grows, and
            // each read costs one pass over it.
            _styles.Add((address, key, value));
        }
    }
}
