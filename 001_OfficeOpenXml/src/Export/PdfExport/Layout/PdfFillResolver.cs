/*
 * Applies a cell's background to a PdfCellLayout for PDF export. The conditional-format fill (dxf)
 * is used only when one exists and the regular fill (xf) is empty; otherwise the xf fill is used.
 * Each branch resolves a solid colour or a pattern, plus a linear gradient; in the xf branch the
 * gradient applies only when the pattern type is None. Colours are turned into PDF colours through
 * LookupColor and PdfColor.SetColorFromHex. Gradient types other than linear set nothing.
 */
using System.Drawing;

using EPPlus.Export.Pdf.Helpers;
using EPPlus.Export.Pdf.Layout;
using EPPlus.Export.Pdf.Resources;

using OfficeOpenXml.Export.PdfExport.Data;
using OfficeOpenXml.Style;

namespace OfficeOpenXml.Export.PdfExport.Layout
{
    internal static class PdfFillResolver
    {
        /// <summary>
        /// The text argument only matters for an xf solid fill that has no background colour; the
        /// fill target must be non-null.
        /// </summary>
        internal static void SetFill(PdfDictionaries dictionaries, PdfCellStyle cellStyle, string text, PdfCellLayout fill)
        {
            var xF = cellStyle.xfFill;
            var dxF = cellStyle.dxfFill;

            if ((dxF != null) && xF.IsEmpty())
            {
                // A dxf without a pattern type is treated as Solid, so a dxf that only carries a
                // background colour still paints it.
                var fillStyle = dxF.PatternType ?? ExcelFillStyle.Solid;
                switch (fillStyle)
                {
                    case ExcelFillStyle.Solid:
                        fill.SetFill(PdfColor.SetColorFromHex(dxF.BackgroundColor.LookupColor()));
                        break;
                    case ExcelFillStyle.None:
                    {
                        break;
                    }
                    default:
                        {
                            // When the dxf pattern colour has no Color set, a fixed hex default is
                            // used, while the background is always looked up.
                            var patternColor = PdfColor.SetColorFromHex(dxF.PatternColor.Color != null
                                    ? dxF.PatternColor.LookupColor()
                                    : "#FFFFFFFF");
                            var bgColor = PdfColor.SetColorFromHex(dxF.BackgroundColor.LookupColor());
                            fill.SetPattern(dictionaries, fillStyle, patternColor, bgColor);
                        }
                        break;
                }
                // A dxf gradient is applied after any pattern or solid fill and is not exclusive
                // with it. With only two stops the second colour also ends the gradient.
                if (dxF.Gradient != null)
                {
                    // A missing gradient type defaults to Linear, which is the only type handled.
                    var gradientType = dxF.Gradient.GradientType ?? eDxfGradientFillType.Linear;
                    switch (gradientType)
                    {
                        case eDxfGradientFillType.Linear:
                            {
                                // Stops 0 and 1 are read unconditionally, so at least two gradient
                                // stops are expected; unset degree and edge offsets become 0.
                                var color1 = PdfColor.SetColorFromHex(dxF.Gradient.Colors[0].Color.LookupColor());
                                var color2 = PdfColor.SetColorFromHex(dxF.Gradient.Colors[1].Color.LookupColor());
                                var color3 = dxF.Gradient.Colors.Count > 2 ? PdfColor.SetColorFromHex(dxF.Gradient.Colors[2].Color.LookupColor()) : color2;
                                var degree = dxF.Gradient.Degree ?? 0;
                                var top = dxF.Gradient.Top ?? 0;
                                var bottom = dxF.Gradient.Bottom ?? 0;
                                var left = dxF.Gradient.Left ?? 0;
                                var right = dxF.Gradient.Right ?? 0;
                                fill.SetGradient(dictionaries, ExcelFillGradientType.Linear, color1, color2, color3, degree, top, bottom, left, right);
                                break;
                            }
                    }
                }
            }
            else
            {
                // The xf branch applies a solid fill first, then any other pattern, and reaches
                // the gradient only when the pattern type is None.
                if (xF.PatternType == ExcelFillStyle.Solid)
                {
                    var backGroundExcelColor = xF.BackgroundColor;
                    // If a solid fill has no resolvable background colour and the cell has text,
                    // Color.Empty is set and the method returns early; with empty text, the empty
                    // lookup result is still passed on.
                    if (string.IsNullOrEmpty(backGroundExcelColor.LookupColor()) && !string.IsNullOrEmpty(text))
                    {
                        fill.SetFill(Color.Empty);
                        return;
                    }

                    fill.SetFill(PdfColor.SetColorFromHex(backGroundExcelColor.LookupColor()));
                }
                else if (xF.PatternType != ExcelFillStyle.None)
                {
                    var fillStyle = xF.PatternType;
                    // The xf branch decides on the default pattern colour by checking whether Rgb
                    // is null, whereas the dxf branch checks Color.
                    var patternColor = PdfColor.SetColorFromHex(xF.PatternColor.Rgb == null ? "#FFFFFFFF" : xF.PatternColor.LookupColor());
                    var bgColor = PdfColor.SetColorFromHex(xF.BackgroundColor.LookupColor());
                        
                    fill.SetPattern(dictionaries, fillStyle, patternColor, bgColor);
                }
                else if (xF.HasGradient)
                {
                    var gradientType = xF.Gradient.Type;
                    switch (gradientType)
                    {
                        case ExcelFillGradientType.Linear:
                            {
                                var color1 = PdfColor.SetColorFromHex(xF.Gradient.Color1.LookupColor());
                                var color2 = PdfColor.SetColorFromHex(xF.Gradient.Color2.LookupColor());
                                var color3 = PdfColor.SetColorFromHex(xF.Gradient.Color3.LookupColor());
                                var degree = xF.Gradient.Degree;
                                // Unset xf gradient offsets arrive as NaN and are mapped to 0,
                                // which matches the dxf defaults above.
                                var top = double.IsNaN(xF.Gradient.Top) ? 0 : xF.Gradient.Top;
                                var bottom = double.IsNaN(xF.Gradient.Bottom) ? 0 : xF.Gradient.Bottom;
                                var left = double.IsNaN(xF.Gradient.Left) ? 0 : xF.Gradient.Left;
                                var right = double.IsNaN(xF.Gradient.Right) ? 0 : xF.Gradient.Right;
                                fill.SetGradient(dictionaries, gradientType, color1, color2, color3, degree, top, bottom, left, right);
                                break;
                            }
                    }
                }
            }
        }
    }
}
