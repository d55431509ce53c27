using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml.Export.PdfExport;
using OfficeOpenXml.Export.PdfExport.Data;
using OfficeOpenXml.Export.PdfExport.TextMapping;
using EPPlus.Export.Pdf.DocumentObjects;
using EPPlus.Export.Pdf.Enums;
using EPPlus.Export.Pdf.Layout;
using EPPlus.Export.Pdf.Settings;
using EPPlus.Graphics.Units;

namespace OfficeOpenXml.Export.PdfExport.Layout;

/// <summary>
/// Image and picture placement for the PDF export: per-cell pictures inside a cell box and the page-anchored
/// drawing placement, including anchor and hyperlink handling.
/// </summary>
internal static class PdfImagePlacement
{
    #region Cell pictures

    /// <summary>
    /// Embeds a cell picture scaled inside a cell box, aligned by the cell's horizontal/vertical alignment.
    /// </summary>
    internal static void AddCellPicture(PdfPageLayout pageLayout, PdfCell map, double x, double y, double effectiveWidth, double rowHeight)
    {
        if (map.CellPictureBytes == null || map.CellPicturePixelWidth <= 0 || map.CellPicturePixelHeight <= 0)
        {
            return;
        }

        // The 2.0 leaves a 1pt inset on each side of the cell box, matching the +1.0/-1.0 applied
        // to the origin below; a box 2pt or narrower gets no picture.
        var avW = effectiveWidth - 2.0;
        var avH = rowHeight - 2.0;
        if (!(avW > 0 && avH > 0))
        {
            return;
        }

        // Uniform scale so the whole picture fits and keeps its aspect ratio; pixel dimensions are
        // treated as points at scale 1. Example: 200x100 px into a 48x18 box gives min(0.24, 0.18)
        // = 0.18, so 36x18 pt with 12pt horizontal slack.
        var scale = Math.Min(avW / map.CellPicturePixelWidth, avH / map.CellPicturePixelHeight);
        var wPt = map.CellPicturePixelWidth * scale;
        var hPt = map.CellPicturePixelHeight * scale;

        PdfCellAlignmentData align = map.ContentAligmnet;
        var imgX = x + 1.0 + CellImageOffsetX(align, avW - wPt);
        // Y runs downward from the cell's top edge here (subtracted), so a positive vertical
        // offset moves the picture lower in the cell.
        var imgY = y - 1.0 - CellImageOffsetY(align, avH - hPt);

        pageLayout.AddChild(new PdfImageLayout(imgX, imgY, wPt, hPt)
        {
            Name = "CellImage_" + map.Name,
            ImageBytes = map.CellPictureBytes
        });
    }

    private static double CellImageOffsetX(PdfCellAlignmentData align, double slack)
    {
        // With no alignment data the picture is centred; zero or negative slack means the picture
        // already fills that axis, so no offset.
        if (slack <= 0 || align == null)
        {
            return slack > 0 ? slack / 2 : 0;
        }

        // Left-like alignments (including General) pin to the left edge; Right uses the full
        // slack; Center and any other value split it evenly.
        switch (align.HorizontalAlignment)
        {
            case ExcelHorizontalAlignment.General:
            case ExcelHorizontalAlignment.Left:
            case ExcelHorizontalAlignment.Fill:
            case ExcelHorizontalAlignment.Justify:
            case ExcelHorizontalAlignment.Distributed:
                return 0;
            case ExcelHorizontalAlignment.Right:
                return slack;
            default:
                return slack / 2;
        }
    }

    private static double CellImageOffsetY(PdfCellAlignmentData align, double slack)
    {
        if (slack <= 0 || align == null)
        {
            return slack > 0 ? slack / 2 : 0;
        }

        // Anything but Top or Bottom, including Center, centres vertically.
        switch (align.VerticalAlignment)
        {
            case ExcelVerticalAlignment.Top:
                return 0;
            case ExcelVerticalAlignment.Bottom:
                return slack;
            default:
                return slack / 2;
        }
    }
    #endregion

    #region Anchored drawings

    /// <summary>
    /// Emits the page's anchored images through the PDF layout tree, adding a link area for images with a hyperlink.
    /// </summary>
    internal static void EmitPageImages(PdfPageLayout pageLayout, Page page, bool isDraft)
    {
        // Draft output leaves out all anchored pictures and their link areas.
        if (isDraft)
        {
            return;
        }

        if (page.Images == null)
        {
            return;
        }

        foreach (var img in page.Images)
        {
            pageLayout.AddChild(new PdfImageLayout(img.X, img.Y, img.Width, img.Height)
            {
                Name = img.Name,
                ImageBytes = img.ImageBytes
            });

            if (img.HyperlinkUri != null || img.HyperlinkTargetSheet != null)
            {
                pageLayout.Links.Add(new LinkDrawInfo()
                {
                    X = img.X,
                    Y = img.Y - img.Height,
                    Width = img.Width,
                    Height = img.Height,
                    Uri = img.HyperlinkUri,
                    TargetSheet = img.HyperlinkTargetSheet,
                    TargetRow = img.HyperlinkTargetRow,
                    TargetColumn = img.HyperlinkTargetColumn,
                    ToolTip = img.HyperlinkToolTip
                });
            }
        }
    }

    /// <summary>
    /// Precomputes each page's anchored images (position, size, image bytes and hyperlink) on <see cref="Page.Images"/>
    /// so the renderers only draw. Column widths and row heights of the range must already be known.
    /// </summary>
    internal static Pages PrecomputeImages(
        PdfPageSettings pageSettings,
        PdfRange range,
        Pages pdfPages,
        List<PdfDrawing> drawings,
        double zeroCharWidth)
    {
        // Pages are returned unchanged, so Page.Images keeps whatever value it already had.
        if (drawings == null || drawings.Count == 0)
        {
            return pdfPages; // nothing to do - the common case stays untouched
        }

        // Cumulative lengths of the rendered columns/rows: heading-relative points used to map
        // an anchored picture onto the range grid.
        var colPrefix = new double[range.ColWidths.Count + 1];
        for (var i = 0; i < range.ColWidths.Count; i++)
        {
            // colPrefix[i] is the left edge of local column i; colPrefix[Count] is the total
            // width. Example: widths 50, 30 give 0, 50, 80.
            colPrefix[i + 1] = colPrefix[i] + range.ColWidths[i];
        }

        var rowPrefix = new double[range.RowHeights.Count + 1];

        for (var i = 0; i < range.RowHeights.Count; i++)
        {
            rowPrefix[i + 1] = rowPrefix[i] + range.RowHeights[i].Height;
        }

        // The original workbook cell origin of the rendered range: worksheet-absolute points before
        // this value become range-relative (ExcelPicture.Position/Size are worksheet-absolute).
        var sheet = range.Range.Worksheet;
        var rangeOriginX = 0.0;

        // Sums widths of worksheet columns before the range, skipping hidden ones, so absolute
        // positions can be shifted into range-relative points.
        for (var c = 1; c < range.Range._fromCol; c++)
        {
            rangeOriginX += sheet.Column(c).Hidden ? 0 : UnitConversion.ExcelColumnWidthToPoints(sheet.Column(c).Width, zeroCharWidth);
        }

        var rangeOriginY = 0.0;

        for (var r = 1; r < range.Range._fromRow; r++)
        {
            rangeOriginY += sheet.Row(r).Hidden ? 0 : sheet.Row(r).Height;
        }

        for (var p = 0; p < pdfPages.Page.Length; p++)
        {
            pdfPages.Page[p] = PrecomputePageImages(pageSettings, range, pdfPages.Page[p], drawings, colPrefix, rowPrefix, rangeOriginX, rangeOriginY);
        }

        return pdfPages;
    }

    /// <summary>Converts an EMU offset to points.</summary>
    private static double PointsFromEmu(long emu)
    {
        // 12700 EMU per point, so 914400 EMU (one inch) is 72pt.
        return emu / 12700.0;
    }

    /// <summary>Converts a pixel extent (anchor fallback size, 96 dpi) to points.</summary>
    private static double PointsFromPixels(double pixels)
    {
        // 9525 EMU per pixel, i.e. 0.75pt per pixel at 96 dpi; 100px becomes 75pt.
        return pixels * 9525.0 / 12700.0; // 1px = 9525EMU
    }

    /// <summary>
    /// Range-relative left edge of a rendered column; an end column outside the rendered range maps to the nearest
    /// edge (the fully clipped case is discarded first).
    /// </summary>
    private static double ColumnEdge(double[] colPrefix, int localCol)
    {
        // Clamping lets a To anchor past the range end at the range's last edge instead of
        // indexing out of bounds.
        return colPrefix[Math.Max(0, Math.Min(localCol, colPrefix.Length - 1))];
    }

    /// <summary>Range-relative top edge of a rendered row; see <see cref="ColumnEdge"/>.</summary>
    private static double RowEdge(double[] rowPrefix, int localRow)
    {
        return rowPrefix[Math.Max(0, Math.Min(localRow, rowPrefix.Length - 1))];
    }

    private static OfficeOpenXml.Export.PdfExport.Data.Page PrecomputePageImages(
        PdfPageSettings pageSettings,
        PdfRange range,
        OfficeOpenXml.Export.PdfExport.Data.Page page,
        List<PdfDrawing> drawings,
        double[] colPrefix,
        double[] rowPrefix,
        double rangeOriginX,
        double rangeOriginY)
    {
        // Replaced on every call, so a page never keeps pictures from an earlier pass.
        page.Images = new List<ImageDrawInfo>();

        // Range-relative extents of the rows/columns this page renders, and the origin its content starts at.
        var rangeColFrom = range.Range._fromCol;
        var rangeRowFrom = range.Range._fromRow;
        var pageColLeft = colPrefix[page.FromColumn - rangeColFrom];
        // The +1 takes the right edge of ToColumn; the page's columns must lie within the range or
        // this index fails.
        var pageColRight = colPrefix[page.ToColumn - rangeColFrom + 1];
        var pageRowTop = rowPrefix[page.FromRow - rangeRowFrom];
        var pageRowBottom = rowPrefix[page.ToRow - rangeRowFrom + 1];
        var contentX = PdfLayout.GetOriginX(pageSettings, page) + page.HeadingWidth + page.PrintTitleWidth;
        // Page Y decreases downward, so headings and print titles are subtracted to reach the
        // first content row.
        var contentY = PdfLayout.GetOriginY(pageSettings, page) - page.HeadingHeight - page.PrintTitleHeight;

        foreach (var drawing in drawings)
        {
            // Pictures in a format that cannot be embedded are skipped silently.
            if (!PdfImageXObject.CanEmbed(drawing.ImageBytes))
            {
                continue;
            }

            var picture = drawing.Picture;
            double left, top, right, bottom;

            if (picture.From != null)
            {
                // Cell anchored: the picture spans the cells between From and To (EMU offsets
                // inside each), or a size taken from its pixel extents.
                var localCol = picture.From.Column + 1 - rangeColFrom;
                var localRow = picture.From.Row + 1 - rangeRowFrom;

                // Only the From cell must lie inside the range; a picture whose top-left anchor is
                // outside is dropped even if part of it would show.
                if (localCol < 0 || localCol >= colPrefix.Length - 1 || localRow < 0 || localRow >= rowPrefix.Length - 1)
                {
                    continue; // anchor outside the rendered range
                }

                left = colPrefix[localCol] + PointsFromEmu(picture.From.ColumnOff);
                top = rowPrefix[localRow] + PointsFromEmu(picture.From.RowOff);

                if (picture.To != null)
                {
                    right = ColumnEdge(colPrefix, picture.To.Column + 1 - rangeColFrom) + PointsFromEmu(picture.To.ColumnOff);
                    bottom = RowEdge(rowPrefix, picture.To.Row + 1 - rangeRowFrom) + PointsFromEmu(picture.To.RowOff);
                }
                else
                {
                    // Without a To anchor the size comes from the picture's pixel extents.
                    right = left + PointsFromPixels(picture.GetPixelWidth());
                    bottom = top + PointsFromPixels(picture.GetPixelHeight());
                }
            }
            else
            {
                if (picture.Position == null || picture.Size == null)
                {
                    continue;
                }

                // Absolute anchored picture: worksheet-absolute points.
                left = PointsFromEmu(picture.Position.X) - rangeOriginX;
                top = PointsFromEmu(picture.Position.Y) - rangeOriginY;
                right = left + PointsFromEmu(picture.Size.Width);
                bottom = top + PointsFromEmu(picture.Size.Height);
            }

            var width = right - left;
            var height = bottom - top;

            // Strict comparisons drop pictures that only touch a page edge. A picture overlapping
            // several pages is added to each, at full size, offset by that page's start.
            if (left >= pageColRight || right <= pageColLeft || top >= pageRowBottom || bottom <= pageRowTop)
            {
                continue; // outside this page
            }

            // Shifting by the page's own left/top edge lets a picture that began on an earlier
            // page start before the content origin.
            var targetX = contentX + (left - pageColLeft);
            var targetY = contentY - (top - pageRowTop);

            // The hyperlink is resolved here against the range's worksheet; the renderers only add the link in page coords.
            string hyperlink = null;
            string targetSheet = null;
            string toolTip = null;
            var targetRow = 0;
            var targetColumn = 0;
            var linkUri = picture.Hyperlink;

            if (linkUri != null)
            {
                var toolTipText = (linkUri as ExcelHyperLink)?.ToolTip;

                // A link with a ReferenceAddress is treated as in-workbook; if it does not
                // resolve, no link is made and the external branch is not tried.
                if (linkUri is ExcelHyperLink eh && !string.IsNullOrEmpty(eh.ReferenceAddress))
                {
                    if (PdfTextMap.TryResolveInternalLink(range.Range.Worksheet, eh.ReferenceAddress, out var sheetName, out var tr, out var tc))
                    {
                        targetSheet = sheetName;
                        targetRow = tr;
                        targetColumn = tc;
                        // The tooltip falls back to the reference address, or to the original URI
                        // for external links, when none is set.
                        toolTip = !string.IsNullOrEmpty(toolTipText) ? toolTipText : eh.ReferenceAddress;
                    }
                }
                else
                {
                    // Returns null for targets that cannot be used, and those pictures get no
                    // link.
                    var text = PdfTextMap.NormalizeExternalTarget(linkUri.OriginalString);

                    if (text != null)
                    {
                        hyperlink = text;
                        toolTip = !string.IsNullOrEmpty(toolTipText) ? toolTipText : linkUri.OriginalString;
                    }
                }
            }

            page.Images.Add(new ImageDrawInfo()
            {
                X = targetX,
                Y = targetY,
                Width = width,
                Height = height,
                ImageBytes = drawing.ImageBytes,
                Name = "Image_" + picture.Name,
                HyperlinkUri = hyperlink,
                HyperlinkTargetSheet = targetSheet,
                HyperlinkTargetRow = targetRow,
                HyperlinkTargetColumn = targetColumn,
                HyperlinkToolTip = toolTip
            });
        }

        return page;
    }
    #endregion
}
