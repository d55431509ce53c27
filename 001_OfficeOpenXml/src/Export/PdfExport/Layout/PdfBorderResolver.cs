/*
 * Works out, for PDF export, which borders a cell draws and with what style and colour. Each side
 * merges the cell's regular (xf) border with its conditional-format (dxf) border, and the xf side
 * wins unless its style is None. SetBorderStyle turns one cell's style into a PdfCellBorderLayout,
 * applying the Suppress flags and an optional black-and-white mode. SetDoubleBorderMiterFlags then
 * looks at neighbouring cells on the same Page through CellAt, which yields null outside the page
 * range, and stores per-side flags for corner joins on that layout. Nothing is cached between
 * calls; every answer is read again from the page map and cell styles.
 */
using System.Drawing;

using EPPlus.Export.Pdf.Helpers;
using EPPlus.Export.Pdf.Layout;

using OfficeOpenXml.Export.PdfExport.Data;
using OfficeOpenXml.Style;

namespace OfficeOpenXml.Export.PdfExport.Layout
{
    /// <summary>
    /// Stateless helpers; the "effective style" rule (xf style unless None, else dxf style when the
    /// dxf has a value) is repeated in SetBorderStyle and the IsDouble* methods and must stay in
    /// step across them.
    /// </summary>
    internal static class PdfBorderResolver
    {

        /// <summary>
        /// True when any side would show a border after suppression, or when the shared diagonal
        /// has a style; a null style means no border.
        /// </summary>
        internal static bool HasBorder(PdfCellStyle cellStyle)
        {
            // Suppression beats both sources. For example, a side with an xf style of Thin and
            // SuppressTop set gives false, while an xf style of None with a dxf that has a value
            // gives true.
            bool SideHas(bool suppress, ExcelBorderItem xf, Style.Dxf.ExcelDxfBorderItem? dxf)
            {
                if (suppress)
                    return false;
                if (xf.Style != ExcelBorderStyle.None)
                    return true;
                // A null dxf compares as null rather than true, so it counts as no border.
                return dxf?.HasValue == true;
            }

            if (cellStyle == null) return false;
            return SideHas(cellStyle.SuppressTop, cellStyle.xfTop, cellStyle.dxfTop)
                || SideHas(cellStyle.SuppressBottom, cellStyle.xfBottom, cellStyle.dxfBottom)
                || SideHas(cellStyle.SuppressLeft, cellStyle.xfLeft, cellStyle.dxfLeft)
                || SideHas(cellStyle.SuppressRight, cellStyle.xfRight, cellStyle.dxfRight)
                || (cellStyle.Diagonal != null && cellStyle.Diagonal.Style != ExcelBorderStyle.None);
        }

        internal static bool HasDiagonalBorder(PdfCellStyle style)
        {
            // Looks only at the shared Diagonal's style, not at the DiagonalUp/DiagonalDown flags
            // that decide which direction is drawn.
            return (style?.Diagonal != null) && (style.Diagonal.Style != ExcelBorderStyle.None);
        }

        // A vertical border is "at" the line between cells (row, col-1)
        // and (row, col) if either neighbor has a left/right border,
        // respectively. Used for the miter-cut detection of double-line
        // borders, which require knowing whether the perpendicular line
        // meeting at a corner is present.
        private static bool VBorderAt(Page page, int row, int col)
        {
            return CellHasLeftBorder(CellAt(page, row, col))
                || CellHasRightBorder(CellAt(page, row, col - 1));
        }

        /// <summary>
        /// The horizontal line between row and row+1 in column col exists if either this cell's
        /// bottom or the cell below's top has a border.
        /// </summary>
        private static bool HBorderBelow(Page page, int row, int col)
        {
            return CellHasBottomBorder(CellAt(page, row, col))
                || CellHasTopBorder(CellAt(page, row + 1, col));
        }

        /// <summary>
        /// The mirror of HBorderBelow: the line between row-1 and row, taken from this cell's top
        /// or the cell above's bottom.
        /// </summary>
        private static bool HBorderAbove(Page page, int row, int col)
        {
            return CellHasTopBorder(CellAt(page, row, col))
                || CellHasBottomBorder(CellAt(page, row - 1, col));
        }

        /// <summary>
        /// Requires a non-null style and non-null xf side items, which are dereferenced directly.
        /// Black-and-white mode forces every colour to black, including the transparent colour used
        /// for a disabled diagonal.
        /// </summary>
        internal static void SetBorderStyle(PdfCellStyle style, PdfCellBorderLayout border, bool isBlackAndWhite)
        {
            var borderTopStyle = style.xfTop.Style != ExcelBorderStyle.None
                ? style.xfTop.Style
                : (style.dxfTop != null && style.dxfTop.HasValue ? style.dxfTop.Style!.Value : ExcelBorderStyle.None);
            // The colour comes from the dxf whenever the xf style is None and a dxf exists, even
            // if that dxf has no value and the style resolved above stays None.
            Color borderTopColor = style.xfTop.Style == ExcelBorderStyle.None && style.dxfTop != null
                ? PdfColor.SetColorFromHex(style.dxfTop.Color.LookupColor(style.dxfTop))
                : PdfColor.SetColorFromHex(style.xfTop.Color.LookupColor(style.xfTop));
            borderTopColor = isBlackAndWhite ? Color.Black : borderTopColor;

            var borderBottomStyle = style.xfBottom.Style != ExcelBorderStyle.None
                ? style.xfBottom.Style
                : (style.dxfBottom != null && style.dxfBottom.HasValue ? style.dxfBottom.Style!.Value : ExcelBorderStyle.None);
            Color borderBottomColor = style.xfBottom.Style == ExcelBorderStyle.None && style.dxfBottom != null 
                ? PdfColor.SetColorFromHex(style.dxfBottom.Color.LookupColor(style.dxfBottom))
                : PdfColor.SetColorFromHex(style.xfBottom.Color.LookupColor(style.xfBottom));
            borderBottomColor = isBlackAndWhite ? Color.Black : borderBottomColor;

            var borderLeftStyle = style.xfLeft.Style != ExcelBorderStyle.None
                ? style.xfLeft.Style
                : (style.dxfLeft != null && style.dxfLeft.HasValue ? style.dxfLeft.Style!.Value : ExcelBorderStyle.None);
            Color borderLeftColor = style.xfLeft.Style == ExcelBorderStyle.None && style.dxfLeft != null
                ? PdfColor.SetColorFromHex(style.dxfLeft.Color.LookupColor(style.dxfLeft))
                : PdfColor.SetColorFromHex(style.xfLeft.Color.LookupColor(style.xfLeft));
            borderLeftColor = isBlackAndWhite ? Color.Black : borderLeftColor;

            var borderRightStyle = style.xfRight.Style != ExcelBorderStyle.None
                ? style.xfRight.Style
                : (style.dxfRight != null && style.dxfRight.HasValue ? style.dxfRight.Style!.Value : ExcelBorderStyle.None);
            Color borderRightColor = style.xfRight.Style == ExcelBorderStyle.None && style.dxfRight != null
                ? PdfColor.SetColorFromHex(style.dxfRight.Color.LookupColor(style.dxfRight))
                : PdfColor.SetColorFromHex(style.xfRight.Color.LookupColor(style.xfRight));
            borderRightColor = isBlackAndWhite ? Color.Black : borderRightColor;

            // Both diagonals share one Diagonal style and colour; each direction is switched on by
            // its own flag. Diagonal is only read when that flag is set, otherwise the style is
            // None and the colour is Transparent.
            var upStyle = style.DiagonalUp ? style.Diagonal.Style : ExcelBorderStyle.None;
            var upColor = style.DiagonalUp ? PdfColor.SetColorFromHex(style.Diagonal.Color.LookupColor(style.Diagonal)) : Color.Transparent;
            upColor = isBlackAndWhite ? Color.Black : upColor;

            var downStyle = style.DiagonalDown ? style.Diagonal.Style : ExcelBorderStyle.None;
            var downColor = style.DiagonalDown ? PdfColor.SetColorFromHex(style.Diagonal.Color.LookupColor(style.Diagonal)) : Color.Transparent;
            downColor = isBlackAndWhite ? Color.Black : downColor;

            // Suppression runs after colour resolution and clears only the style, so a suppressed
            // side still passes its resolved colour on.
            if (style.SuppressTop) borderTopStyle = ExcelBorderStyle.None;
            if (style.SuppressBottom) borderBottomStyle = ExcelBorderStyle.None;
            if (style.SuppressLeft) borderLeftStyle = ExcelBorderStyle.None;
            if (style.SuppressRight) borderRightStyle = ExcelBorderStyle.None;

            // Argument order is top, bottom, left, right, then up and down diagonals; each style
            // must stay next to its own colour.
            border.SetStyle(
                borderTopStyle, borderTopColor,
                borderBottomStyle, borderBottomColor,
                borderLeftStyle, borderLeftColor,
                borderRightStyle, borderRightColor,
                upStyle, upColor,
                downStyle, downColor);
        }

        // Look up a page-local cell by absolute row/col. Cells outside the
        // page's rendered range (e.g. another page) are treated as empty,
        // since miter detection only matters within the current page.
        private static PdfCell? CellAt(Page page, int row, int col)
        {
            // Bounds are inclusive. For example, on a page spanning rows 5 to 20, row 4 or row 21
            // yields null.
            if (row < page.FromRow || row > page.ToRow || col < page.FromColumn || col > page.ToColumn)
            {
                return null;
            }
            // Map is indexed by absolute sheet row and column, not by page-relative offsets.
            return page.Map[row, col];
        }

        /// <summary>
        /// Only writes the flags in border.BorderData, which must exist. The horizontal lines run
        /// left to right, with start at the cell's left edge (col) and end at its right edge
        /// (col+1). The vertical lines run bottom to top, with start at the bottom edge and end at
        /// the top.
        /// </summary>
        internal static void SetDoubleBorderMiterFlags(Page page, int row, int col, PdfCellBorderLayout border)
        {
            var bd = border.BorderData;

            bool Vat(int r, int c) => VBorderAt(page, r, c);
            bool Hbelow(int r, int c) => HBorderBelow(page, r, c);
            bool Habove(int r, int c) => HBorderAbove(page, r, c);

            // The top line's start corner meets the vertical line at this cell's left edge either
            // below the corner (row) or above it (row-1); its end uses the right edge at col+1.
            bd.Top.PerpAtStart = Vat(row, col) || Vat(row - 1, col);
            bd.Top.PerpAtEnd = Vat(row, col + 1) || Vat(row - 1, col + 1);

            // The same columns as the top line, but the perpendicular lines sit in this row and
            // the row below.
            bd.Bottom.PerpAtStart = Vat(row, col) || Vat(row + 1, col);
            bd.Bottom.PerpAtEnd = Vat(row, col + 1) || Vat(row + 1, col + 1);

            // The left line starts at the bottom-left corner, where a horizontal line may run
            // under this cell (col) or extend left under the neighbour (col-1); the end does the
            // same at the top edge.
            bd.Left.PerpAtStart = Hbelow(row, col) || Hbelow(row, col - 1);
            bd.Left.PerpAtEnd = Habove(row, col) || Habove(row, col - 1);

            // Like the left line, but the neighbouring horizontal segment lies to the right, at
            // col+1.
            bd.Right.PerpAtStart = Hbelow(row, col) || Hbelow(row, col + 1);
            bd.Right.PerpAtEnd = Habove(row, col) || Habove(row, col + 1);

            // NeighborDouble mirrors MiteredBorderRect's Kind match: a
            // neighbor only "continues" into the outline line via miter
            // if its opposite-side border is also double.
            bd.Top.NeighborDouble = IsDoubleBottom(CellAt(page, row - 1, col));
            bd.Bottom.NeighborDouble = IsDoubleTop(CellAt(page, row + 1, col));
            bd.Left.NeighborDouble = IsDoubleRight(CellAt(page, row, col - 1));
            bd.Right.NeighborDouble = IsDoubleLeft(CellAt(page, row, col + 1));

            var topCell = CellAt(page, row - 1, col);
            var bottomCell = CellAt(page, row + 1, col);
            var leftCell = CellAt(page, row, col - 1);
            var rightCell = CellAt(page, row, col + 1);

            // The mapping treats an up diagonal as running bottom-left to top-right. The upper
            // neighbour's up diagonal touches this cell's top-left corner (start), and its down
            // diagonal touches the top-right corner (end); the other three sides follow the same
            // corner matching.
            bd.Top.NeighborDiagAtStart = HasDiagUp(topCell);
            bd.Top.NeighborDiagAtEnd = HasDiagDown(topCell);
            bd.Bottom.NeighborDiagAtStart = HasDiagDown(bottomCell);
            bd.Bottom.NeighborDiagAtEnd = HasDiagUp(bottomCell);
            bd.Left.NeighborDiagAtStart = HasDiagDown(leftCell);
            bd.Left.NeighborDiagAtEnd = HasDiagUp(leftCell);
            bd.Right.NeighborDiagAtStart = HasDiagUp(rightCell);
            bd.Right.NeighborDiagAtEnd = HasDiagDown(rightCell);

            // Diagonal neighbors for outer-line miters at a corner cell.
            // A corner of this cell is cut when the cell diagonally
            // adjacent to it has borders on both sides facing that
            // corner. Each corner flag is shared by the two lines that
            // meet there.
            var tlDiag = CellAt(page, row - 1, col - 1);
            var trDiag = CellAt(page, row - 1, col + 1);
            var blDiag = CellAt(page, row + 1, col - 1);
            var brDiag = CellAt(page, row + 1, col + 1);
            // A corner is cut when the diagonal neighbour has borders on both sides that face this
            // cell. For example, the top-left corner is cut when the up-left cell has both a
            // bottom and a right border.
            bool topCutStart = CellHasBottomBorder(tlDiag) && CellHasRightBorder(tlDiag);
            bool topCutEnd = CellHasBottomBorder(trDiag) && CellHasLeftBorder(trDiag);
            bool botCutStart = CellHasTopBorder(blDiag) && CellHasRightBorder(blDiag);
            bool botCutEnd = CellHasTopBorder(brDiag) && CellHasLeftBorder(brDiag);
            bd.Top.CutOuterAtStart = topCutStart;
            bd.Top.CutOuterAtEnd = topCutEnd;
            bd.Bottom.CutOuterAtStart = botCutStart;
            bd.Bottom.CutOuterAtEnd = botCutEnd;
            // The vertical lines start at the bottom, so the left line takes the bottom-left flag
            // as its start and the top-left flag as its end; the right line uses the right-hand
            // corners the same way.
            bd.Left.CutOuterAtStart = botCutStart;
            bd.Left.CutOuterAtEnd = topCutStart;
            bd.Right.CutOuterAtStart = botCutEnd;
            bd.Right.CutOuterAtEnd = topCutEnd;
        }

        /// <summary>
        /// Needs the up flag set, a non-null Diagonal and a non-None style; a null cell or style
        /// gives false.
        /// </summary>
        private static bool HasDiagUp(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            return style != null && style.DiagonalUp && style.Diagonal != null && style.Diagonal.Style != ExcelBorderStyle.None;
        }

        private static bool HasDiagDown(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            return style != null && style.DiagonalDown && style.Diagonal != null && style.Diagonal.Style != ExcelBorderStyle.None;
        }

        // Neighbor continues the outline line into the corner via miter
        // only if its facing side is also double; a single-style facing
        // side is drawn straight without extension, which would leave a
        // visible gap at the junction.
        private static bool IsDoubleTop(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;
            // Uses the same effective-style rule as SetBorderStyle but ignores the Suppress flags,
            // so a suppressed double side still counts as double here.
            var eff = style.xfTop.Style != ExcelBorderStyle.None
                ? style.xfTop.Style
                : (style.dxfTop != null && style.dxfTop.HasValue ? style.dxfTop.Style!.Value : ExcelBorderStyle.None);
            return eff == ExcelBorderStyle.Double;
        }

        private static bool IsDoubleBottom(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;
            var eff = style.xfBottom.Style != ExcelBorderStyle.None
                ? style.xfBottom.Style
                : (style.dxfBottom != null && style.dxfBottom.HasValue ? style.dxfBottom.Style!.Value : ExcelBorderStyle.None);
            return eff == ExcelBorderStyle.Double;
        }

        private static bool IsDoubleLeft(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;
            var eff = style.xfLeft.Style != ExcelBorderStyle.None
                ? style.xfLeft.Style
                : (style.dxfLeft != null && style.dxfLeft.HasValue ? style.dxfLeft.Style!.Value : ExcelBorderStyle.None);
            return eff == ExcelBorderStyle.Double;
        }

        private static bool IsDoubleRight(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;
            var eff = style.xfRight.Style != ExcelBorderStyle.None
                ? style.xfRight.Style
                : (style.dxfRight != null && style.dxfRight.HasValue ? style.dxfRight.Style!.Value : ExcelBorderStyle.None);
            return eff == ExcelBorderStyle.Double;
        }

        /// <summary>
        /// Unlike SetBorderStyle, a null xf side is tolerated here. A dxf counts when it has any
        /// value, whatever its style, and suppression is not considered. For example, xf None with
        /// a dxf that has a value gives true.
        /// </summary>
        internal static bool CellHasRightBorder(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;
            if (style.xfRight == null || style.xfRight.Style == ExcelBorderStyle.None)
            {
                return style.dxfRight?.HasValue ?? false;
            }
            return true;
        }

        internal static bool CellHasLeftBorder(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;

            if (style.xfLeft == null || style.xfLeft.Style == ExcelBorderStyle.None)
            {
                return style.dxfLeft?.HasValue ?? false;
            }
            return true;
        }

        internal static bool CellHasTopBorder(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;
            if (style.xfTop == null || style.xfTop.Style == ExcelBorderStyle.None)
            {
                return style.dxfTop?.HasValue ?? false;
            }
            return true;
        }

        internal static bool CellHasBottomBorder(PdfCell? cell)
        {
            var style = cell?.CellStyle;
            if (style == null) return false;

            if (style.xfBottom == null || style.xfBottom.Style == ExcelBorderStyle.None)
            {
                return style.dxfBottom?.HasValue ?? false;
            }
            return true;
        }
    }

}
