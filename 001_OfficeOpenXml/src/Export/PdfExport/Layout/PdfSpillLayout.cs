using System;
using System.Collections.Generic;
using EPPlus.Export.Pdf.Settings;
using EPPlus.Export.Pdf.Resources;
using EPPlus.Export.Pdf.Layout;
using OfficeOpenXml.Export.PdfExport.Data;
using EPPlus.Export.Pdf.Enums;

namespace OfficeOpenXml.Export.PdfExport.Layout
{
    internal static class PdfSpillLayout
    {
        /// <summary>
        /// Precomputes spill cells for all pages.
        /// </summary>
        internal static Pages PrecomputeSpillCells(
            PdfPageSettings pageSettings,
            PdfRange range,
            Pages pdfPages)
        {
            for (int i = 0; i < pdfPages.Page.Length; i++)
            {
                var page = pdfPages.Page[i];
                page.SpillCells = new List<SpillCellDraw>();

                double windowOriginX = PdfLayout.GetOriginX(pageSettings, page)
                                     + page.HeadingWidth + page.PrintTitleWidth;
                double windowOriginY = PdfLayout.GetOriginY(pageSettings, page)
                                     - page.HeadingHeight - page.PrintTitleHeight;

                AddIncomingSpill(page, range,
                    page.FromRow, page.ToRow,
                    page.FromColumn, page.ToColumn,
                    windowOriginX, windowOriginY,
                    isPrintTitle: false);

                pdfPages.Page[i] = page;
            }

            return pdfPages;
        }

        /// <summary>
        /// Records at most one incoming spill per side for each row, the nearest non-empty cell to
        /// the left and the nearest to the right of the window. A merged neighbour ends the scan on
        /// that side. Does nothing when the page's SpillCells list has not been created.
        /// </summary>
        internal static void AddIncomingSpill(
           Page page,
           PdfRange range,
           int fromRow,
           int toRow,
           int windowFromCol,
           int windowToCol,
           double windowOriginX,
           double windowOriginY,
           bool isPrintTitle)
        {
            if (page.SpillCells == null)
                return;

            // Pre-compute the total width of the source window.
            // This is the right edge of all content in the window and the start X for rightward spill.
            double windowRightX = windowOriginX;
            // Column widths are always taken at page.FromRow, so every row of the window uses the
            // same column geometry.
            for (int c = windowFromCol; c <= windowToCol; c++)
                windowRightX += PdfRangeGeometry.RangeColWidth(range, page.FromRow, c);

            double rowY = windowOriginY;
            for (int row = fromRow; row <= toRow; row++)
            {
                double rowHeight = PdfRangeGeometry.RangeRowHeight(range, row);
                double currentRowY = rowY;
                // rowY is stepped down before the height check so that rows with no height still
                // keep the following rows at the right Y.
                rowY -= rowHeight;

                if (rowHeight <= 0) continue;

                // Scan LEFT from windowFromCol - 1 down to Range._fromCol
                double leftX = windowOriginX;
                // leftX marks the left edge of col once the width is subtracted, so after this
                // loop step it is the x where that neighbour cell starts.
                for (int col = windowFromCol - 1; col >= range.Range._fromCol; col--)
                {
                    double colWidth = PdfRangeGeometry.RangeColWidth(range, page.FromRow, col);
                    leftX -= colWidth;

                    var neighbourCell = PdfRangeGeometry.RangeCell(range, row, col);
                    // A missing cell is treated as empty, and the scan keeps going further left.
                    if (neighbourCell == null) continue;

                    if (neighbourCell.Merged) break;

                    if (string.IsNullOrEmpty(neighbourCell.Text)) continue;

                    var neighbourAlignment = neighbourCell.ContentAligmnet?.HorizontalAlignment
                        ?? ExcelHorizontalAlignment.General;

                    // Where the neighbour's text ends. For a 40-wide column starting at leftX =
                    // 100 with text length 60, General ends at 160, Center at 100 + 20 + 30 = 150,
                    // and Right at 140, the column's own right edge.
                    double neighbourEndX = neighbourAlignment == ExcelHorizontalAlignment.Right
                        ? leftX + colWidth
                        : neighbourAlignment == ExcelHorizontalAlignment.Center
                            ? leftX + colWidth * 0.5 + neighbourCell.TotalTextLength * 0.5
                            : leftX + neighbourCell.TotalTextLength;

                    // The nearest non-empty neighbour decides the outcome. If its text stops short
                    // of the window, or it wraps or fills and so never overflows, cells further
                    // left are never looked at.
                    if (neighbourEndX <= windowOriginX || neighbourAlignment == ExcelHorizontalAlignment.Fill
                        || neighbourCell.ContentAligmnet?.WrapText == true) break;

                    // The visible part runs from the window origin to the first blocked cell.
                    double clipLeftX = FirstBlockedX(page, range, row,
                        windowFromCol, windowToCol, windowOriginX, windowRightX,
                        fromLeft: true);

                    // The whole source cell is laid out at its own position, and the clip
                    // rectangle keeps only the part inside the window, up to the first occupied
                    // window cell.
                    page.SpillCells.Add(new SpillCellDraw
                    {
                        Cell = neighbourCell,
                        X = leftX,
                        Y = currentRowY,
                        Width = colWidth,
                        Height = rowHeight,
                        ClipX = windowOriginX,
                        ClipY = currentRowY,
                        ClipWidth = clipLeftX - windowOriginX,
                        ClipHeight = rowHeight,
                        IsPrintTitle = isPrintTitle,
                    });

                    break;
                }

                // Scan RIGHT from windowToCol + 1 onwards
                double rightX = windowRightX;
                // Unlike the left scan, rightX is moved forward only after a cell is skipped, so
                // it holds the left edge of the current col.
                for (int col = windowToCol + 1; col <= range.Range._toCol; col++)
                {
                    double colWidth = PdfRangeGeometry.RangeColWidth(range, page.FromRow, col);

                    var neighbourCell = PdfRangeGeometry.RangeCell(range, row, col);
                    if (neighbourCell == null)
                    {
                        rightX += colWidth;
                        continue;
                    }

                    if (neighbourCell.Merged) break;

                    if (string.IsNullOrEmpty(neighbourCell.Text))
                    {
                        rightX += colWidth;
                        continue;
                    }

                    var neighbourAlignment = neighbourCell.ContentAligmnet?.HorizontalAlignment
                        ?? ExcelHorizontalAlignment.General;

                    // Where the neighbour's text starts. Right alignment pulls the start back by
                    // the text length, and Center pulls it back by half the text length from the
                    // column's middle.
                    double neighbourStartX = neighbourAlignment == ExcelHorizontalAlignment.Right
                        ? rightX + colWidth - neighbourCell.TotalTextLength
                        : neighbourAlignment == ExcelHorizontalAlignment.Center
                            ? rightX + colWidth * 0.5 - neighbourCell.TotalTextLength * 0.5
                            : rightX;

                    // Text that begins at or beyond the window's right edge, or that wraps or
                    // fills, draws nothing inside the window.
                    if (neighbourStartX >= windowRightX || neighbourAlignment == ExcelHorizontalAlignment.Fill
                        || neighbourCell.ContentAligmnet?.WrapText == true) break;

                    // The visible part runs from the last blocked cell to the window's right edge.
                    double clipRightX = FirstBlockedX(page, range, row,
                        windowFromCol, windowToCol, windowOriginX, windowRightX,
                        fromLeft: false);

                    page.SpillCells.Add(new SpillCellDraw
                    {
                        Cell = neighbourCell,
                        X = rightX,
                        Y = currentRowY,
                        Width = colWidth,
                        Height = rowHeight,
                        ClipX = clipRightX,
                        ClipY = currentRowY,
                        ClipWidth = windowRightX - clipRightX,
                        ClipHeight = rowHeight,
                        IsPrintTitle = isPrintTitle,
                    });

                    break;
                }
            }
        }

        /// <summary>
        /// Returns the x where the spill has to stop inside the window. From the left, this is the
        /// left edge of the first merged or non-empty window cell, or windowRightX if there is
        /// none. From the right, it is the right edge of the last such cell, or windowOriginX if
        /// there is none.
        /// </summary>
        private static double FirstBlockedX(
            Page page,
            PdfRange range,
            int row,
            int windowFromCol,
            int windowToCol,
            double windowOriginX,
            double windowRightX,
            bool fromLeft)
        {
            if (fromLeft)
            {
                // Scan rightward from windowFromCol to find first blocked/non-empty cell.
                // Return its X position (left edge of that cell).
                double lx = windowOriginX;
                for (int col = windowFromCol; col <= windowToCol; col++)
                {
                    var cell = PdfRangeGeometry.RangeCell(range, row, col);
                    if (cell != null)
                    {
                        if (cell.Merged || !string.IsNullOrEmpty(cell.Text))
                            return lx;
                    }
                    lx += PdfRangeGeometry.RangeColWidth(range, page.FromRow, col);
                }
                // No obstruction found — return the window right edge
                return windowRightX;
            }
            else
            {
                // Scan leftward from windowToCol to find first blocked/non-empty cell.
                // Return its X position (right edge of that cell = left edge + width).
                double rx = windowRightX;
                // rx is moved back before the check, so rx + colWidth is the right edge of the
                // blocking cell.
                for (int col = windowToCol; col >= windowFromCol; col--)
                {
                    double colWidth = PdfRangeGeometry.RangeColWidth(range, page.FromRow, col);
                    rx -= colWidth;
                    var cell = PdfRangeGeometry.RangeCell(range, row, col);
                    if (cell != null)
                    {
                        if (cell.Merged || !string.IsNullOrEmpty(cell.Text))
                            return rx + colWidth;
                    }
                }
                // No obstruction found — return the window origin
                return windowOriginX;
            }
        }

        internal static void AddSpillCells(
            PdfPageSettings pageSettings,
            PdfDictionaries dictionaries,
            Page page,
            PdfPageLayout pageLayout)
        {
            if (page.SpillCells == null)
                return;

            foreach (var spill in page.SpillCells)
            {
                var map = spill.Cell;

                // Spill entries with no laid-out text lines produce nothing to draw.
                if (map.TextLines == null || map.TextLines.Count == 0)
                    continue;

                // A zero or negative clip width happens when the first window cell is already
                // occupied, so the spill is dropped here instead of being drawn fully clipped
                // away.
                if (spill.ClipWidth <= 0 || spill.ClipHeight <= 0)
                    continue;

                var spillLayout = new PdfCellContentLayout(
                    pageSettings,
                    dictionaries,
                    map,
                    spill.X,
                    spill.Y,
                    spill.Width,
                    spill.Height,
                    1,
                    1,
                    0,
                    null);

                // The prefix keeps the spill layout's name distinct from the layout of the same
                // cell in its own position.
                spillLayout.Name = "Spill_" + map.Name;
                spillLayout.IsPrintTitle = spill.IsPrintTitle;

                spillLayout.GidsAndCharMap(dictionaries);

                spillLayout.SetupClipping(
                    spill.ClipX,
                    spill.ClipY,
                    spill.ClipWidth,
                    spill.ClipHeight,
                    false,
                    false);

                pageLayout.AddChild(spillLayout);
            }
        }

        /// <summary>
        /// Calculates the draw origin X and clip width for a cell.
        /// If the cell overflows into empty, unmerged neighbour columns, those columns are included
        /// so the text isn't clipped — matching Excel's overflow behaviour.
        /// </summary>
        internal static (double drawX, double clipWidth, bool clipLeft, bool clipRight) GetOverflowClip(
            PdfCell map,
            Page page,
            int row,
            int col,
            double x,
            double effectiveWidth)
        {
            // Scan right: include consecutive empty columns to the right of col
            double ScanRight()
            {
                double extra = 0;
                // The scan stops at page.ToColumn, so overflow never extends past the page's last
                // column. Spill into other pages is handled by AddIncomingSpill instead.
                for (int c = col + 1; c <= page.ToColumn; c++)
                {
                    var neighbour = page.Map[row, c];
                    // The first merged neighbour or neighbour with text stops the overflow, even
                    // when later columns are empty.
                    if (neighbour.Merged || !string.IsNullOrEmpty(neighbour.Text)) break;
                    extra += neighbour.ColumnWidth;
                }
                return extra;
            }

            // Scan left: include consecutive empty columns to the left of col
            double ScanLeft()
            {
                double extra = 0;
                for (int c = col - 1; c >= page.FromColumn; c--)
                {
                    var neighbour = page.Map[row, c];
                    if (neighbour.Merged || !string.IsNullOrEmpty(neighbour.Text)) break;
                    extra += neighbour.ColumnWidth;
                }
                return extra;
            }

            var alignment = map.ContentAligmnet;
            // With no alignment information, the cell is clipped to its own width.
            if (alignment == null)
                return (x, effectiveWidth, false, false);

            var halign = alignment.HorizontalAlignment;

            // Fill and wrapped text don't overflow, and text that fits the cell needs no overflow
            if (halign == ExcelHorizontalAlignment.Fill
                || alignment.WrapText
                || map.TotalTextLength <= map.ColumnWidth)
                return (x, effectiveWidth, false, false);

            if (halign == ExcelHorizontalAlignment.Left || halign == ExcelHorizontalAlignment.General)
            {
                // Left/General — overflow to the right
                double rightExtra = ScanRight();
                return (x, effectiveWidth + rightExtra, false, true);
            }
            else if (halign == ExcelHorizontalAlignment.Right)
            {
                // Right-aligned text overflows left — extend drawX left
                double leftExtra = ScanLeft();
                // The draw origin moves left by the absorbed width, so right-aligned text keeps
                // its right edge in place while the clip area grows leftward. For x = 200, a
                // 30-wide cell, and two empty 50-wide columns on the left, drawX is 100 and
                // clipWidth is 130.
                return (x - leftExtra, effectiveWidth + leftExtra, true, false);
            }
            else if (halign == ExcelHorizontalAlignment.Center)
            {
                // Center — overflows both sides — extend both ways
                double leftExtra = ScanLeft();
                double rightExtra = ScanRight();
                // Center overflow takes every empty column on each side, whatever the text length,
                // so the clip area can be wider than the text itself.
                return (x - leftExtra, effectiveWidth + leftExtra + rightExtra, true, true);
            }
            else
            {
                // Any other alignment is clipped to its own cell.
                return (x, effectiveWidth, false, false);
            }
        }
    }
}
