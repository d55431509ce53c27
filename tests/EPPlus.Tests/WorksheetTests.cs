using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Xunit;

namespace EPPlus.Tests
{
    public class WorksheetTests
    {
        private static ExcelWorksheet NewSheet()
        {
            return new ExcelPackage().Workbook.Worksheets.Add("Sheet1");
        }

        private static void AssertBordered(ExcelRange cell, string argb)
        {
            foreach (var side in new[] { cell.Style.Border.Top, cell.Style.Border.Bottom, cell.Style.Border.Left, cell.Style.Border.Right })
            {
                Assert.Equal(ExcelBorderStyle.Thin, side.Style);
                Assert.Equal(argb, side.Color.Rgb);
            }
        }

        [Theory]
        [InlineData(1, "A")]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(28, "AB")]
        [InlineData(702, "ZZ")]
        [InlineData(703, "AAA")]
        [InlineData(0, "")]
        [InlineData(-3, "")]
        public void GetColumnNameGivesLetters(int column, string expected)
        {
            Assert.Equal(expected, EPPlusHelper.GetColumnName(column));
        }

        [Fact]
        public void GetColumnCellsStylesWholeColumnsIncludingCellsWrittenLater()
        {
            var ws = NewSheet();
            var columns = EPPlusHelper.GetColumnCells(ws, 2, 4);
            columns.Style.Font.Bold = true;
            ws.Cells["C500000"].Value = "late";

            Assert.Equal(1, columns.Start.Row);
            Assert.Equal(ExcelAddressBase.MaxRows, columns.End.Row);
            Assert.True(ws.Cells[ExcelAddressBase.MaxRows, 4].Style.Font.Bold);
            Assert.True(ws.Cells["C500000"].Style.Font.Bold);
            Assert.False(ws.Cells[1, 5].Style.Font.Bold);
        }

        [Fact]
        public void AlterColorKeysColoursToSheetRowsAndAlterColorWithBorderBordersTheBlock()
        {
            var ws = NewSheet();
            EPPlusHelper.AlterColor(ws, 2, 5, 1, 2, Color.Red, Color.Blue);
            EPPlusHelper.AlterColorWithBorder(ws, 10, 11, 1, 1, Color.Red, Color.Blue, Color.Green);

            Assert.Equal(ExcelFillStyle.Solid, ws.Cells[2, 1].Style.Fill.PatternType);
            Assert.Equal("FF0000FF", ws.Cells[2, 2].Style.Fill.BackgroundColor.Rgb);
            Assert.Equal("FFFF0000", ws.Cells[3, 1].Style.Fill.BackgroundColor.Rgb);
            Assert.Equal("FF0000FF", ws.Cells[4, 1].Style.Fill.BackgroundColor.Rgb);
            Assert.Equal(ExcelFillStyle.None, ws.Cells[6, 1].Style.Fill.PatternType);
            Assert.Equal(ExcelBorderStyle.None, ws.Cells[2, 1].Style.Border.Top.Style);
            Assert.Equal("FF0000FF", ws.Cells[10, 1].Style.Fill.BackgroundColor.Rgb);
            Assert.Equal("FFFF0000", ws.Cells[11, 1].Style.Fill.BackgroundColor.Rgb);
            AssertBordered(ws.Cells[11, 1], "FF008000");
        }

        [Fact]
        public void SetSolidBackgroundWithBorderAndAlignFillsBordersAndAligns()
        {
            var ws = NewSheet();
            EPPlusHelper.SetSolidBackgroundWithBorderAndAlign(ws, 1, 2, 1, 3, Color.Yellow);

            for (int col = 1; col <= 3; col++)
            {
                var cell = ws.Cells[2, col];
                Assert.Equal(ExcelFillStyle.Solid, cell.Style.Fill.PatternType);
                Assert.Equal("FFFFFF00", cell.Style.Fill.BackgroundColor.Rgb);
                AssertBordered(cell, "FF000000");
                Assert.Equal(col == 1 ? ExcelHorizontalAlignment.Right : ExcelHorizontalAlignment.Left, cell.Style.HorizontalAlignment);
                Assert.Equal(ExcelVerticalAlignment.Top, cell.Style.VerticalAlignment);
            }
            Assert.Equal(ExcelVerticalAlignment.Bottom, ws.Cells[3, 1].Style.VerticalAlignment);
        }

        [Fact]
        public void TabularDataBlockWritesLabelsValuesAndShading()
        {
            var ws = NewSheet();
            var block = new EPPlusHelper.TabularDataBlock();
            var names = block.AddColumn("Name");
            names.AddCell("a");
            names.AddCell("b");
            names.AddCell("c");
            block.AddColumn("Price", "0.00").AddCell(1.5);

            block.WriteToWorksheet(ws, 2, 2);

            Assert.Equal("Name", ws.Cells["B2"].Value);
            Assert.Equal("c", ws.Cells["B5"].Value);
            Assert.Equal(1.5, ws.Cells["C3"].Value);
            Assert.Equal("0.00", ws.Cells["C3"].Style.Numberformat.Format);
            Assert.Equal("General", ws.Cells["B3"].Style.Numberformat.Format);
            var label = ws.Cells["C2"].Style;
            Assert.Equal(14, label.Font.Size);
            Assert.True(label.Font.Bold);
            Assert.Equal(ExcelHorizontalAlignment.Center, label.HorizontalAlignment);
            Assert.Equal("FFA6A6A6", label.Fill.BackgroundColor.Rgb);
            Assert.False(ws.Cells["C3"].Style.Font.Bold);
            Assert.Equal("FFF2F2F2", ws.Cells["C5"].Style.Fill.BackgroundColor.Rgb);
            Assert.Null(ws.Cells["C6"].Style.Fill.BackgroundColor.Rgb);
            AssertBordered(ws.Cells["C5"], "FF000000");
            AssertBordered(ws.Cells["B2"], "FF000000");

            var empty = NewSheet();
            new EPPlusHelper.TabularDataBlock().WriteToWorksheet(empty, 1, 1);
            Assert.Null(empty.Dimension);
        }

        [Fact]
        public void LaterStyleSettingsWinWhereTheyOverlap()
        {
            var ws = NewSheet();
            ws.Cells["A1:C3"].SetBorderStyle(ExcelBorderStyle.Thin).SetBorderColor(Color.Red);
            ws.Cells["B2"].Style.Border.Left.Style = ExcelBorderStyle.None;

            AssertBordered(ws.Cells["C3"], "FFFF0000");
            Assert.Equal(ExcelBorderStyle.None, ws.Cells["B2"].Style.Border.Left.Style);
            Assert.Equal(ExcelBorderStyle.Thin, ws.Cells["B2"].Style.Border.Right.Style);
        }

        [Fact]
        public void CellValuesAreSetAndReadBackTyped()
        {
            var ws = NewSheet();
            ws.SetCellValue(1, 1, "42");
            ws.SetCellValue("B1", "not a number");
            var block = ws.SetCellValue(3, 4, 1, 2, 7);

            Assert.Equal(42, ws.GetCellValue<int>(1, 1));
            Assert.Equal(-1, ws.GetCellValue(2, 1, -1));
            Assert.Equal(-1, ws.GetCellValue(1, 2, -1));
            Assert.Equal(0, ws.GetCellValue<int>(9, 9));
            Assert.Equal("7", ws.GetCellValue<string>(4, 2));
            Assert.Equal(7, ws.GetCell(3, 1, 4, 2).Value);
            Assert.Equal(7, ws.GetCell(4, 2).Value);
            Assert.Equal(new[] { 3, 1, 4, 2 }, new[] { block.Start.Row, block.Start.Column, block.End.Row, block.End.Column });
        }

        [Fact]
        public void AddWritesAcrossOrDownAndReturnsTheRangeWritten()
        {
            var ws = NewSheet();
            var across = ws.Add(ws.Cells["B2"], InsertDirection.Across, new[] { 1, 2, 3 });
            var down = ws.Add(ws.Cells["A5"], InsertDirection.Down, new[] { "x", "y" });

            Assert.Equal(new object[] { 1, 2, 3 }, new[] { ws.Cells["B2"].Value, ws.Cells["C2"].Value, ws.Cells["D2"].Value });
            Assert.Equal(new[] { 2, 2, 2, 4 }, new[] { across.Start.Row, across.Start.Column, across.End.Row, across.End.Column });
            Assert.Equal("y", ws.Cells["A6"].Value);
            Assert.Equal(new[] { 5, 1, 6, 1 }, new[] { down.Start.Row, down.Start.Column, down.End.Row, down.End.Column });
        }

        [Fact]
        public void ToDataTableReadsTheUsedAreaAsShownText()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var ws = NewSheet();
            ws.Cells["B2"].Value = "Name";
            ws.Cells["C2"].Value = "name";
            ws.Cells["D2"].Value = " ";
            ws.Cells["E2"].Value = "Name";
            ws.Cells["B3"].Value = 1234.5;
            ws.Cells["B3"].Style.Numberformat.Format = "#,##0";
            ws.Cells["C3"].Value = 0.25;
            ws.Cells["C3"].Style.Numberformat.Format = "0%";
            ws.Cells["D3"].Value = new DateTime(2024, 3, 7);
            ws.Cells["D3"].Style.Numberformat.Format = "dd/mm/yyyy";
            ws.Cells["E4"].Value = 2.5;

            var table = ws.ToDataTable(true);

            Assert.Equal(new[] { "Name", "name_1", "Column4", "Name_2" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "1.235", "25%", "07/03/2024", "" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "", "", "", "2,5" }, table.Rows[1].ItemArray);

            var plain = ws.ToDataTable();
            Assert.Equal("Column2", plain.Columns[0].ColumnName);
            Assert.Equal(3, plain.Rows.Count);
            Assert.Equal("Name", plain.Rows[0][0]);

            Assert.Empty(NewSheet().ToDataTable(true).Columns);
            var taken = NewSheet();
            taken.Add(taken.Cells["A1"], InsertDirection.Across, new[] { "Name", "Name_2", "Name" });
            Assert.Equal("Name_3", taken.ToDataTable(true).Columns[2].ColumnName);
        }

        [Fact]
        public void RowsAndColumnsOfARangeHideAndUnhide()
        {
            var ws = NewSheet();
            var range = ws.Cells["C4:E6"];

            range.Row().Hide();
            range.Column().Hide();
            ws.GetColumn(3).Hide(false);

            Assert.True(ws.GetRow(4).Hidden);
            Assert.False(ws.GetRow(5).Hidden);
            Assert.False(ws.Column(3).Hidden);
            Assert.Same(ws.Row(4), range.Row());
        }
    }
}
