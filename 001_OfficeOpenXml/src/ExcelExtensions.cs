/*
 * Extension methods over the spreadsheet types that let calls chain and read or write cells by row
 * and column, and that turn a worksheet's used area into a DataTable. Setters for values, borders
 * and hidden state return the object they change, so further calls can follow. GetCellValue reads
 * a single cell and converts its value through a private TypeConverter helper, falling back to a
 * default value. Add writes a sequence of values one cell at a time from a range's top-left corner
 * and returns the range it filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using OfficeOpenXml.Style;

namespace OfficeOpenXml
{
    public static class ExcelExtensions
    {

        /// <summary>
        /// Uses only the range's first column, so for C2:E5 this gives column C (3).
        /// </summary>
        public static ExcelColumn Column(this ExcelRange excelRange)
        {
            return excelRange.Worksheet.GetColumn(excelRange._fromCol);
        }

        /// <summary>
        /// Uses only the range's first row, so for C2:E5 this gives row 2.
        /// </summary>
        public static ExcelRow Row(this ExcelRange excelRange)
        {
            return excelRange.Worksheet.GetRow(excelRange._fromRow);
        }

        /// <summary>
        /// Assigns the one value to the whole range and returns that same range, which lets the
        /// border setters be chained after it.
        /// </summary>
        public static ExcelRange SetValue<TValue>(this ExcelRange excelRange, TValue value)
        {
            excelRange.Value = value;
            return excelRange;
        }

        public static ExcelRange SetBorderStyle(this ExcelRange excelRange, ExcelBorderStyle style)
        {
            var border = excelRange.Style.Border;
            // The chained assignment gives the bottom, top, left and right borders the same style
            // in a single statement.
            border.Bottom.Style = border.Top.Style = border.Left.Style = border.Right.Style = style;
            return excelRange;
        }

        public static ExcelRange SetBorderColor(this ExcelRange excelRange, Color color)
        {
            var border = excelRange.Style.Border;
            // Each side's colour is an object of its own, so it has to be set four times.
            border.Bottom.Color.SetColor(color);
            border.Top.Color.SetColor(color);
            border.Right.Color.SetColor(color);
            border.Left.Color.SetColor(color);
            return excelRange;
        }

        public static ExcelRange SetCellValue<TValue>(this ExcelWorksheet sheet, int cellRow, int cellColumn, TValue value)
        {
            return sheet.Cells[cellRow, cellColumn].SetValue(value);
        }

        public static ExcelRange SetCellValue<TValue>(this ExcelWorksheet sheet, string cellAddress, TValue value)
        {
            return sheet.Cells[cellAddress].SetValue(value);
        }

        /// <summary>
        /// Parameters come as row from, row to, column from, column to, while the indexer and
        /// GetCell take row from, column from, row to, column to.
        /// </summary>
        public static ExcelRange SetCellValue<TValue>(this ExcelWorksheet sheet, int cellRowFrom, int cellRowTo, int cellColumnFrom, int cellColumnTo, TValue value)
        {
            return sheet.Cells[cellRowFrom, cellColumnFrom, cellRowTo, cellColumnTo].SetValue(value);
        }

        public static TValue GetCellValue<TValue>(this ExcelWorksheet sheet, int cellRow, int cellColumn)
        {
            return sheet.GetCellValue<TValue>(cellRow, cellColumn, default(TValue));
        }

        /// <summary>
        /// Reads the cell's raw Value rather than its display text. A null value, or one the
        /// converter can't handle, returns defaultValue.
        /// </summary>
        public static TValue GetCellValue<TValue>(this ExcelWorksheet sheet, int cellRow, int cellColumn, TValue defaultValue)
        {
            return sheet.Cells[cellRow, cellColumn].Value.ConvertTo<TValue>(defaultValue);
        }

        public static ExcelRange GetCell(this ExcelWorksheet sheet, int cellRow, int cellColumn)
        {
            return sheet.Cells[cellRow, cellColumn];
        }

        public static ExcelRange GetCell(this ExcelWorksheet sheet, int cellRowFrom, int cellColumnFrom, int cellRowTo, int cellColumnTo)
        {
            return sheet.Cells[cellRowFrom, cellColumnFrom, cellRowTo, cellColumnTo];
        }

        public static ExcelRow GetRow(this ExcelWorksheet sheet, int rowNumber)
        {
            return sheet.Row(rowNumber);
        }

        public static ExcelColumn GetColumn(this ExcelWorksheet sheet, int columnNumber)
        {
            return sheet.Column(columnNumber);
        }

        /// <summary>
        /// Writing starts at the range's top-left cell and moves one column right (Across) or one
        /// row down for each value. For example, three values written Across from B2 fill B2, C2
        /// and D2.
        /// </summary>
        public static ExcelRange Add<TValue>(this ExcelWorksheet sheet, ExcelRange excelRange, InsertDirection direction, IEnumerable<TValue> values)
        {
            int row = excelRange._fromRow;
            int column = excelRange._fromCol;
            ExcelRange currentExcelRange = excelRange;
            foreach (var value in values)
            {
                currentExcelRange = sheet.GetCell(row, column).SetValue(value);
                if (direction == InsertDirection.Across)
                    column++;
                else
                    row++;
            }
            // The result runs from the original range's first row and last column to the last
            // written cell. In the Across example that is B2:D2, and written downward from B2 it
            // is B2:B4. With no values, the last range is still the original one, so the result is
            // the single cell at its first row and last column.
            return sheet.GetCell(excelRange._fromRow, excelRange._toCol, currentExcelRange._fromRow, currentExcelRange._toCol);
        }

        public static DataTable ToDataTable(this ExcelWorksheet source)
        {
            // Without a header, every column is named "Column" plus its sheet column number, and
            // the first used row is read as data.
            return source.ToDataTable(false);
        }

        /// <summary>
        /// Reads the sheet's used area only. Every table column is left at its default type. A
        /// sheet with no used cells gives an empty table.
        /// </summary>
        public static DataTable ToDataTable(this ExcelWorksheet source, bool hasHeader)
        {
            DataTable tbl = new DataTable();
            if (source.Dimension == null)
            {
                return tbl;
            }
            int startRow = source.Dimension.Start.Row;
            int startCol = source.Dimension.Start.Column;
            int endRow = source.Dimension.End.Row;
            int endCol = source.Dimension.End.Column;

            for (int col = startCol; col <= endCol; col++)
            {
                DataColumn dc = new DataColumn();
                if (hasHeader)
                {
                    // The header for each column comes from the first used row. A blank or
                    // whitespace-only header falls back to "Column" plus the sheet column number,
                    // so a blank header in column 3 gives "Column3".
                    var dcName = source.Cells[startRow, col];
                    if (dcName != null && dcName.Value != null && !string.IsNullOrWhiteSpace(dcName.Text))
                    {
                        var columnName = dcName.Text.Trim();
                        if (tbl.Columns.Contains(columnName))
                        {
                            // The suffix counts the existing columns whose names start with this
                            // header, ignoring case, and grows past any name already taken. For
                            // example, the headers "Name", "Name", "Name" become "Name", "Name_1",
                            // "Name_2".
                            var count = 0;
                            foreach (DataColumn column in tbl.Columns)
                            {
                                if (column.ColumnName.ToLower().StartsWith(columnName.ToLower()))
                                {
                                    count++;
                                }
                            }
                            if (count > 0)
                            {
                                while (tbl.Columns.Contains($"{columnName}_{count}"))
                                {
                                    count++;
                                }
                                columnName += $"_{count}";
                            }
                        }
                        dc.ColumnName = columnName;
                        // The caption keeps the trimmed header text without any "_n" suffix, so
                        // repeated headers share a caption even though their names differ.
                        dc.Caption = dcName.Text.Trim();
                    }
                    else
                    {
                        dc.ColumnName = $"Column{col}";
                        dc.Caption = $"Column{col}";
                    }
                }
                else
                {
                    dc.ColumnName = $"Column{col}";
                    dc.Caption = $"Column{col}";
                }
                tbl.Columns.Add(dc);
            }
            if (hasHeader)
            {
                // Data rows start below the header row. A sheet whose only used row is the header
                // therefore gives a table with columns and no rows.
                startRow++;
            }

            // add rows
            for (int rw = startRow; rw <= endRow; rw++)
            {
                DataRow dr = tbl.NewRow();
                for (int col = startCol; col <= endCol; col++)
                {
                    var cell = source.Cells[rw, col];
                    if (cell != null && cell.Value != null && !string.IsNullOrWhiteSpace(cell.Text))
                    {
                        // The sheet column is shifted by the first used column to get the table
                        // index, so with data starting at column 3, sheet column 3 goes to index
                        // 0. The value stored is the cell's displayed Text, not its raw Value.
                        dr[col - startCol] = cell.Text;
                    }
                    else
                    {
                        // A missing or blank cell is stored as an empty string, not DBNull.
                        dr[col - startCol] = "";
                    }
                }
                tbl.Rows.Add(dr);
            }
            return tbl;
        }

        public static ExcelColumn Hide(this ExcelColumn column)
        {
            // Hiding is the default, and Hide(false) makes the column visible again.
            return Hide(column, true);
        }

        public static ExcelColumn Hide(this ExcelColumn column, bool hide)
        {
            column.Hidden = hide;
            return column;
        }

        public static ExcelRow Hide(this ExcelRow row)
        {
            // Hiding is the default, and Hide(false) makes the row visible again.
            return Hide(row, true);
        }

        public static ExcelRow Hide(this ExcelRow row, bool hide)
        {
            row.Hidden = hide;
            return row;
        }

        /// <summary>
        /// 将任意object转换为特定类型值
        /// </summary>
        private static T ConvertTo<T>(this object value)
        {
            // Return default if this object is null
            return value.ConvertTo<T>(default(T));
        }

        /// <summary>
        /// Tries a direct cast first, then the value's own converter, then the target type's
        /// converter. If none of them applies, or any step throws, defaultValue is returned.
        /// </summary>
        private static T ConvertTo<T>(this object value, T defaultValue)
        {
            //Return default if this value is null
            if (value != null)
            {
                try
                {
                    Type toType = typeof(T);
                    Type fromType = value.GetType();

                    // Return cast if this value is already the correct instance type
                    if (fromType == toType)
                        return (T)value;

                    // Get a converter for this value
                    TypeConverter toConverter = TypeDescriptor.GetConverter(value);

                    //If we can convert this object then lets do it
                    if (toConverter != null)
                    {
                        // A converter usually reports CanConvertTo only for a few targets such as
                        // string, so most conversions go on to the next step.
                        if (toConverter.CanConvertTo(toType))
                            return (T)toConverter.ConvertTo(value, toType);
                    }

                    // Couldn't convert using toConverter, so try fromConverter
                    TypeConverter fromConverter = TypeDescriptor.GetConverter(toType);
                    if (fromConverter != null)
                    {
                        // For example, the string "42" asked as int reaches this step, where the
                        // Int32 converter can convert from string and returns 42. A string like
                        // "abc" makes ConvertFrom throw instead.
                        if (fromConverter.CanConvertFrom(fromType))
                            return (T)fromConverter.ConvertFrom(value);
                    }
                }
                catch (Exception)
                {
                    // Any conversion exception is swallowed, so a bad value reads as defaultValue
                    // rather than as an error.
                    return defaultValue;
                }
            }
            return defaultValue;
        }
    }
}
