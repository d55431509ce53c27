/*
 * Points at a block of one worksheet and carries reads and writes to it. Values go cell by cell
 * into the worksheet's dictionary. Styles go into the worksheet's style list as one entry for the
 * whole block. The indexers and Style build new objects on each access, so a range holds no values
 * of its own.
 */
using System;
using System.Globalization;
using OfficeOpenXml.Style;

namespace OfficeOpenXml
{
    /// <summary>
    /// A block of cells on a worksheet. Values and styles set through it reach every cell of the
    /// block; read through it, they are the top-left cell's.
    /// </summary>
    public class ExcelRange : ExcelAddressBase, IDisposable
    {
        private readonly ExcelWorksheet _worksheet;

        internal ExcelRange(ExcelWorksheet worksheet, int fromRow, int fromCol, int toRow, int toCol) : base(fromRow, fromCol, toRow, toCol)
        {
            _worksheet = worksheet;
        }

        internal ExcelRange(ExcelWorksheet worksheet, string address) : base(address)
        {
            _worksheet = worksheet;
        }

        /// <summary>
        /// The address is read on the whole sheet, not relative to this range: a range over A1:B2
        /// indexed with "C3" still means C3.
        /// </summary>
        public ExcelRange this[string address]
        {
            get { return new ExcelRange(_worksheet, address); }
        }

        public ExcelRange this[int row, int col]
        {
            get { return new ExcelRange(_worksheet, row, col, row, col); }
        }

        public ExcelRange this[int fromRow, int fromCol, int toRow, int toCol]
        {
            get { return new ExcelRange(_worksheet, fromRow, fromCol, toRow, toCol); }
        }

        public ExcelWorksheet Worksheet { get { return _worksheet; } }

        public ExcelStyle Style { get { return new ExcelStyle(this); } }

        public object Value
        {
            get { return _worksheet.GetValue(_fromRow, _fromCol); }
            set
            {
                // Each cell gets its own entry. Setting null removes the entries, so those cells
                // drop out of Dimension.
                for (int row = _fromRow; row <= _toRow; row++)
                {
                    for (int col = _fromCol; col <= _toCol; col++)
                    {
                        _worksheet.SetValue(row, col, value);
                    }
                }
            }
        }

        /// <summary>
        /// The value as its number format shows it, in the current culture.
        /// </summary>
        public string Text
        {
            get
            {
                var value = Value;
                var format = Style.Numberformat.Format;
                // An empty cell shows as an empty string, whatever its format.
                if (value == null)
                {
                    return "";
                }
                // Unset, Format reads "General", so a value prints as Convert.ToString gives it;
                // 2.5 becomes "2,5" in a culture that uses a decimal comma.
                if (string.IsNullOrEmpty(format) || format == "General")
                {
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
                }
                if (value is DateTime date)
                {
                    // In a date format Excel's m is the month, and '/' stands for itself.
                    return date.ToString(format.Replace("m", "M").Replace("/", "\\/"), CultureInfo.CurrentCulture);
                }
                var typeCode = Type.GetTypeCode(value.GetType());
                // SByte to Decimal covers the integer and floating-point types, so 1234.5 with
                // "0.00" gives "1234.50" in en-US. Bool, char and string fall through to plain
                // conversion.
                if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
                {
                    return ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);
                }
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Returns the setting that covers the top-left cell, or defaultValue if none does.
        /// </summary>
        internal T GetStyle<T>(string key, T defaultValue)
        {
            return _worksheet.GetStyleValue(_fromRow, _fromCol, key, defaultValue);
        }

        internal void SetStyle(string key, object value)
        {
            _worksheet.SetStyleValue(this, key, value);
        }

        public void Dispose()
        {
        }
    }
}
