using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using EPPlus.DrawingRenderer.RenderItems.SvgPresets;
using OfficeOpenXml;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Prices");

                var block = new EPPlusHelper.TabularDataBlock();
                var names = block.AddColumn("Name");
                var prices = block.AddColumn("Price", "0.00");
                var dates = block.AddColumn("Since", "yyyy-mm-dd");
                names.AddCell("Apple");
                prices.AddCell(1.2);
                dates.AddCell(new DateTime(2024, 3, 1));
                names.AddCell("Pear");
                prices.AddCell(0.85);
                dates.AddCell(new DateTime(2025, 7, 15));
                block.WriteToWorksheet(sheet, 1, 1);

                EPPlusHelper.AlterColorWithBorder(sheet, 2, 3, 1, 3, Color.White, Color.LightGray, Color.Black);

                Console.WriteLine("Price of " + sheet.GetCellValue<string>(3, 1) + ": " + sheet.GetCellValue<double>(3, 2));
                var table = sheet.ToDataTable(true);
                Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine(string.Join(" | ", row.ItemArray));
                }
            }

            var canvas = new SvgCanvas(300, 200);
            canvas.AddRenderItem(RenderPresets.Rectangle);
            canvas.AddRenderItem(RenderPresets.Circle);
            canvas.AddRenderItem(RenderPresets.RotatedContainer);
            canvas.AddRenderItem(RenderPresets.TextContainer, 30);
            var path = Path.GetFullPath("canvas.svg");
            File.WriteAllText(path, canvas.RenderSvgString());
            Console.WriteLine("Canvas written to " + path);
        }
    }
}
