/*
 * Static helpers that style rectangular blocks of worksheet cells, each block given by inclusive
 * row and column bounds. The combined helpers call the simpler ones in a fixed order:
 * AlterColorWithBorder shades rows and then borders them, and SetSolidBackgroundWithBorderAndAlign
 * fills, borders in black, then aligns. GetColumnName turns a 1-based column number into letters,
 * and GetColumnCells uses it to build a whole-column address. The nested TabularDataBlock collects
 * labelled columns of values and then writes them in one pass. It styles the label row and body
 * afterwards and reuses SetCompleteBorder for the outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml.Style;
using System.Drawing;

namespace OfficeOpenXml
{
    public static class EPPlusHelper
    {
        /// <summary>
        /// Builds an address such as "B:D" from 2 and 4, so every row of those columns is selected.
        /// </summary>
        public static ExcelRange GetColumnCells(ExcelWorksheet wks, int startColNum, int endColNum)
        {
            string startColLetter = GetColumnName(startColNum);
            string endColLetter = GetColumnName(endColNum);
            return wks.Cells[startColLetter + ":" + endColLetter];
        }

        /// <summary>
        /// Column numbers are 1-based; zero or a negative number skips the loop and returns an
        /// empty string.
        /// </summary>
        public static string GetColumnName(int colNum)
        {
            int num, remainder;
            string alpha = String.Empty;

            num = colNum;

            // Works in base 26 with no zero digit. For 28, the remainder is 1, giving 'B', and num
            // becomes 1. Then the remainder is 0, giving 'A', and num becomes 0, so the result is
            // "AB". For 26, the remainder is 25, giving 'Z', and num becomes 0.
            while (num > 0)
            {
                remainder = (num - 1) % 26;
                // 65 is 'A'. The least significant letter is found first, so each new letter is
                // put in front.
                alpha = Convert.ToChar(65 + remainder).ToString() + alpha; 
                num = (num - remainder) / 26; 
            }

            return alpha; 
        }

        public static void AlterColorWithBorder(ExcelWorksheet ws, int rowStart, int rowEnd, int colStart, int colEnd, Color firstRowColor, Color secondRowColor, Color borderColor)
        {
            AlterColor(ws, rowStart, rowEnd, colStart, colEnd, firstRowColor, secondRowColor);
            SetCompleteBorder(ws, rowStart, rowEnd, colStart, colEnd, borderColor);
        }

        public static void AlterColor(ExcelWorksheet ws, int rowStart, int rowEnd, int colStart, int colEnd, Color firstRowColor, Color secondRowColor)
        {
            using (ws.Cells[rowStart, colStart, rowEnd, colEnd]) 
            {
                // Both rowStart and rowEnd are included.
                for (int row = rowStart; row < rowEnd + 1; row++)
                {
                    ws.Cells[row, colStart, row, colEnd].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    // Parity uses the sheet row number, not the offset from rowStart. If rowStart
                    // is 2, the first row gets secondRowColor.
                    if (row % 2 == 1)
                    {
                        ws.Cells[row, colStart, row, colEnd].Style.Fill.BackgroundColor.SetColor(firstRowColor);
                    } else
                    {
                        ws.Cells[row, colStart, row, colEnd].Style.Fill.BackgroundColor.SetColor(secondRowColor);
                    }
                }
            }
        }

        /// <summary>
        /// Setting border style on a multi-cell range applies it to each cell, so inner cell edges
        /// get lines as well as the outer edge.
        /// </summary>
        public static void SetCompleteBorder(ExcelWorksheet ws, int rowStart, int rowEnd, int colStart, int colEnd, Color color)
        {
            using (ExcelRange r = ws.Cells[rowStart, colStart, rowEnd, colEnd])
            {
                r.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                r.Style.Border.Bottom.Color.SetColor(color);

                r.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                r.Style.Border.Left.Color.SetColor(color);

                r.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                r.Style.Border.Right.Color.SetColor(color);

                r.Style.Border.Top.Style = ExcelBorderStyle.Thin;
                r.Style.Border.Top.Color.SetColor(color);
            }
        }

        public static void SetBackground(ExcelWorksheet ws, int rowStart, int rowEnd, int colStart, int colEnd, Color color)
        {
            using (ExcelRange r = ws.Cells[rowStart, colStart, rowEnd, colEnd])
            {
                r.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                r.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        public static void SetSolidBackgroundWithBorderAndAlign(ExcelWorksheet ws, int rowStart, int rowEnd, int colStart, int colEnd, Color color)
        {
            SetBackground(ws, rowStart, rowEnd, colStart, colEnd, color);
            // The three-argument FromArgb gives opaque black, with alpha 255.
            SetCompleteBorder(ws, rowStart, rowEnd, colStart, colEnd, Color.FromArgb(0, 0, 0));
            AlignColumnValues(ws, rowStart, rowEnd, colStart, colEnd);
        }

        /// <summary>
        /// Each column is styled on its own because the first column is right-aligned and the rest
        /// are left-aligned. Every cell is top-aligned.
        /// </summary>
        public static void AlignColumnValues(ExcelWorksheet ws, int rowStart, int rowEnd, int colStart, int colEnd)
        {
            for (int col = colStart; col <= colEnd; col++)
            {
                using (ExcelRange r = ws.Cells[rowStart, col, rowEnd, col])
                {
                    r.Style.HorizontalAlignment = col == colStart ? OfficeOpenXml.Style.ExcelHorizontalAlignment.Right : OfficeOpenXml.Style.ExcelHorizontalAlignment.Left;
                    r.Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;
                }
            }
        }

        /// <summary>
        /// Fill it through AddColumn and AddCell, then call WriteToWorksheet. Labels default to a
        /// mid gray and data cells to a lighter gray.
        /// </summary>
        public class TabularDataBlock
        {
            private readonly List<TabularDataBlockColumn> _columns = new List<TabularDataBlockColumn>();

            private Color _columnLabelsBackgroundColor = Color.FromArgb(166, 166, 166);
            private Color _dataCellsBackgroundColor = Color.FromArgb(242, 242, 242);

            /// <summary>
            /// The returned list is the live collection, so callers can add or remove columns
            /// directly.
            /// </summary>
            public List<TabularDataBlockColumn> Columns { get { return _columns; } }

            public Color ColumnLabelsBackgroundColor
            {
                get { return _columnLabelsBackgroundColor; }
                set { _columnLabelsBackgroundColor = value; }
            }

            public Color DataCellsBackgroundColor
            {
                get { return _dataCellsBackgroundColor; }
                set { _dataCellsBackgroundColor = value; }
            }

            public class TabularDataBlockColumn
            {
                public string ColumnLabel { get; set; }
                /// <summary>
                /// A null or empty format leaves the written cells' number format untouched.
                /// </summary>
                public string Numberformat { get; set; }

                private readonly List<object> _cellValues = new List<object>(); 
                /// <summary>
                /// Values are written top to bottom in the order they were added; null entries
                /// still take up a row.
                /// </summary>
                public List<object> CellValues { get { return _cellValues; }} 

                public TabularDataBlockColumn(string columnLabel, string numberformat = null)
                {
                    this.ColumnLabel = columnLabel;
                    this.Numberformat = numberformat;
                }

                public void AddCell(Object cellValue)
                {
                    CellValues.Add(cellValue);
                }
            }

            public TabularDataBlockColumn AddColumn(string columnLabel, string numberformat = null)
            {
                var newCol = new TabularDataBlockColumn(columnLabel, numberformat);
                this.Columns.Add(newCol);
                return newCol;
            }

            /// <summary>
            /// Each column's label goes in startAtRow and its values go in the rows below. Columns
            /// may differ in length. A block with no columns writes nothing.
            /// </summary>
            public void WriteToWorksheet(ExcelWorksheet worksheet, int startAtRow, int startAtColumn)
            {
                // Besides writing nothing, this return is needed because Max on an empty column
                // list would throw, and the label range would end one column before it starts.
                if (this.Columns.Count == 0)
                {
                    return;
                }

                var colNum = startAtColumn;

                foreach (var column in this.Columns)
                {
                    // Each column restarts at the label row, so columns can differ in length.
                    var rowNum = startAtRow;

                    worksheet.Cells[rowNum, colNum].Value = column.ColumnLabel;

                    foreach (var cellValue in column.CellValues)
                    {
                        // The pre-increment puts the first value directly below the label.
                        worksheet.Cells[++rowNum, colNum].Value = cellValue;

                        if (!string.IsNullOrEmpty(column.Numberformat))
                        {
                            // The format is set only on cells that received a value, not on the
                            // padding cells of shorter columns.
                            worksheet.Cells[rowNum, colNum].Style.Numberformat.Format = column.Numberformat;
                        }
                    }

                    colNum++;
                }

                // Covers just the label row: one cell per column.
                using (var r = worksheet.Cells[startAtRow, startAtColumn, startAtRow, startAtColumn + this.Columns.Count - 1])
                {
                    r.Style.Font.Size = 14;
                    r.Style.Font.Bold = true;
                    r.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    r.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    r.Style.Fill.BackgroundColor.SetColor(this.ColumnLabelsBackgroundColor);
                }

                // The body extends to the longest column, so shorter columns get shaded, bordered
                // empty cells.
                var rowEnd = startAtRow + this.Columns.Max(col => col.CellValues.Count);
                var colEnd = startAtColumn + this.Columns.Count - 1;

                // If labels start at row 3 and the columns hold 2 and 5 values, rowEnd is 8 and
                // the body fills rows 4 to 8.
                using (var r = worksheet.Cells[startAtRow + 1, startAtColumn, rowEnd, colEnd])
                {
                    r.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    r.Style.Fill.BackgroundColor.SetColor(this.DataCellsBackgroundColor);
                }

                // The border spans the label row and the full body, drawn on every cell.
                SetCompleteBorder(worksheet, startAtRow, rowEnd, startAtColumn, colEnd, Color.Black);
            }
        }
    }
}
