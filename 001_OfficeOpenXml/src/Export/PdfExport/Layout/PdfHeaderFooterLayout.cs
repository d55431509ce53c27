/*
 * Builds the header and footer layout for each PDF page from the worksheet's header/footer
 * settings. GetHeaderFooter attaches the sheet's settings to every page, and AddHeaderFooter then
 * lays out one page. Text-only slots get their page numbers filled in, are shaped, placed in a
 * horizontal box from HeaderFooterBox and wrapped in a PdfHeaderFooterPart with a scale pivot.
 * Slots holding an image go through a second pass that splits the text at the image, shapes each
 * side as its own run and places left run, image and right run in a row. Y grows upward, so
 * headers hang from page height minus the header margin and footers sit on the footer margin.
 */
using System;
using System.Collections.Generic;
using EPPlus.Export.Pdf.DocumentObjects;
using EPPlus.Export.Pdf.Enums;
using EPPlus.Export.Pdf.Layout;
using EPPlus.Export.Pdf.Resources;
using EPPlus.Export.Pdf.Settings;
using EPPlus.Fonts.OpenType.Integration;
using EPPlus.Graphics;
using EPPlus.Graphics.Geometry;
using EPPlus.Graphics.Units;
using OfficeOpenXml.Export.PdfExport.Data;
using OfficeOpenXml.Export.PdfExport.TextShaping;

namespace OfficeOpenXml.Export.PdfExport.Layout
{
	internal static class PdfHeaderFooterLayout
	{
		internal static Pages GetHeaderFooter(PdfRange range, Pages pdfPages, PdfWorksheet pdfSheet)
		{
			for (int i = 0; i < pdfPages.Page.Length; i++)
			{
				// The page is read into a local, changed and stored back, so the change reaches
				// the array even if Page is a value type.
				Page pageTemp = pdfPages.Page[i];
				pageTemp.HeaderFooters = pdfSheet.HeaderFooters;
				pdfPages.Page[i] = pageTemp;
			}
			return pdfPages;
		}

		internal static void AddHeaderFooter(PdfPageLayout pageLayout, Page page, PdfPageSettings pageSettings,
			PdfDictionaries dictionaries, int displayedPageNumber, int physicalPageIndex, int totalPages)
		{
			// Pages with no header/footer settings get no header or footer parts at all.
			if (page.HeaderFooters == null)
			{
				return;
			}
			pageLayout.ScaleHeaderFooterWithDocument = page.HeaderFooters.ScaleWithDocument;
			// The rule type comes from the physical page index, not the displayed number, so the
			// choice of slot set does not depend on where page numbering starts.
			HeaderFooterType ruleType = page.HeaderFooters.GetPageType(physicalPageIndex);
			// 1. ordinary run HF cells
			PdfHeaderFooter leftHeaderTemp = page.HeaderFooters.Get(ruleType, HeaderFooterSection.Header, HeaderFooterAlignment.Left);
			bool align = page.HeaderFooters.AlignWithMargins;
			// One box serves all six text slots and the image pass, so every slot follows the same
			// margin alignment.
			var (boxLeft, boxWidth) = HeaderFooterBox(pageSettings, align);
			// Image slots are skipped here and handled in the image pass below.
			// ShapeHeaderFooterText returns false when shaping gives no lines, which also guards
			// the TextLines[0] access.
			if (leftHeaderTemp != null && !leftHeaderTemp.HasImage &&
				ShapeHeaderFooterText(pageSettings, dictionaries, leftHeaderTemp, displayedPageNumber, totalPages))
			{
				double leftHeaderAscent = leftHeaderTemp.Content.TextLines[0].LargestAscent;
				double leftHeaderTextX = boxLeft;
				// Subtracting the first line's largest ascent puts the tallest glyph's top on the
				// header line. With page height 842, header margin 21.6 and ascent 8, the baseline
				// is 812.4, and the scale anchor is back at 820.4.
				double leftHeaderTextY = pageSettings.PageSize.HeightPu - pageSettings.Margins.HeaderPu - leftHeaderAscent;
				var leftHeaderText = new PdfCellContentLayout(pageSettings, dictionaries, leftHeaderTemp,
					leftHeaderTextX, leftHeaderTextY)
				{
					ScaleAnchorX = leftHeaderTextX,
					ScaleAnchorY = leftHeaderTextY + leftHeaderAscent,
					Name = "LeftHeader"
				};
				AddHeaderFooterTextPart(pageLayout, dictionaries, leftHeaderText, HeaderFooterSection.Header,
					HeaderFooterAlignment.Left, pageSettings, align);
			}

			// center header cell
			PdfHeaderFooter centerHeaderTemp = page.HeaderFooters.Get(ruleType, HeaderFooterSection.Header,
				HeaderFooterAlignment.Center);
			if (centerHeaderTemp != null && !centerHeaderTemp.HasImage &&
				ShapeHeaderFooterText(pageSettings, dictionaries, centerHeaderTemp, displayedPageNumber, totalPages))
			{
				double centerHeaderAscent = centerHeaderTemp.Content.TextLines[0].LargestAscent;
				double centerHeaderTextX = boxLeft;
				double centerHeaderTextY = pageSettings.PageSize.HeightPu - pageSettings.Margins.HeaderPu - centerHeaderAscent;
				// Only the centre slot passes a width, the full box width, and its anchor is the
				// middle of the box.
				double centerHeaderWidth = boxWidth;
				var centerHeaderText = new PdfCellContentLayout(pageSettings, dictionaries, centerHeaderTemp,
					centerHeaderTextX, centerHeaderTextY, centerHeaderWidth)
				{
					ScaleAnchorX = centerHeaderTextX + centerHeaderWidth / 2,
					ScaleAnchorY = centerHeaderTextY + centerHeaderAscent,
					Name = "CenterHeader"
				};
				AddHeaderFooterTextPart(pageLayout, dictionaries, centerHeaderText, HeaderFooterSection.Header,
					HeaderFooterAlignment.Center, pageSettings, align);
			}

			// right header cell
			PdfHeaderFooter rightHeaderTemp = page.HeaderFooters.Get(ruleType, HeaderFooterSection.Header,
				HeaderFooterAlignment.Right);
			if (rightHeaderTemp != null && !rightHeaderTemp.HasImage &&
				ShapeHeaderFooterText(pageSettings, dictionaries, rightHeaderTemp, displayedPageNumber, totalPages))
			{
				double rightHeaderAscent = rightHeaderTemp.Content.TextLines[0].LargestAscent;
				// The right slot's x and scale anchor are both the box's right edge.
				double rightHeaderTextX = boxLeft + boxWidth;
				double rightHeaderTextY = pageSettings.PageSize.HeightPu - pageSettings.Margins.HeaderPu - rightHeaderAscent;
				var rightHeaderText = new PdfCellContentLayout(pageSettings, dictionaries, rightHeaderTemp,
					rightHeaderTextX, rightHeaderTextY)
				{
					ScaleAnchorX = rightHeaderTextX,
					ScaleAnchorY = rightHeaderTextY + rightHeaderAscent,
					Name = "RightHeader"
				};
				AddHeaderFooterTextPart(pageLayout, dictionaries, rightHeaderText, HeaderFooterSection.Header,
					HeaderFooterAlignment.Right, pageSettings, align);
			}

			// left footer cell
			PdfHeaderFooter leftFooterTemp = page.HeaderFooters.Get(ruleType, HeaderFooterSection.Footer,
				HeaderFooterAlignment.Left);
			if (leftFooterTemp != null && !leftFooterTemp.HasImage &&
				ShapeHeaderFooterText(pageSettings, dictionaries, leftFooterTemp, displayedPageNumber, totalPages))
			{
				// Footers measure the last line's descent, so the baseline sits that far above the
				// footer margin. With footer margin 21.6 and descent 2, the y is 23.6 and the
				// anchor is back at 21.6.
				int lastLeftIndex = leftFooterTemp.Content.TextLines.Count - 1;
				double leftFooterDescent = leftFooterTemp.Content.TextLines[lastLeftIndex].LargestDescent;
				double leftFooterTextX = boxLeft;
				double leftFooterTextY = pageSettings.Margins.FooterPu + leftFooterDescent;
				var leftFooterText = new PdfCellContentLayout(pageSettings, dictionaries, leftFooterTemp,
					leftFooterTextX, leftFooterTextY)
				{
					ScaleAnchorX = leftFooterTextX,
					ScaleAnchorY = leftFooterTextY - leftFooterDescent,
					Name = "LeftFooter"
				};
				AddHeaderFooterTextPart(pageLayout, dictionaries, leftFooterText, HeaderFooterSection.Footer,
					HeaderFooterAlignment.Left, pageSettings, align);
			}

			// center footer cell
			PdfHeaderFooter centerFooterTemp = page.HeaderFooters.Get(ruleType, HeaderFooterSection.Footer,
				HeaderFooterAlignment.Center);
			if (centerFooterTemp != null && !centerFooterTemp.HasImage &&
				ShapeHeaderFooterText(pageSettings, dictionaries, centerFooterTemp, displayedPageNumber, totalPages))
			{
				int lastCenterIndex = centerFooterTemp.Content.TextLines.Count - 1;
				double centerFooterDescent = centerFooterTemp.Content.TextLines[lastCenterIndex].LargestDescent;
				double centerFooterTextX = boxLeft;
				double centerFooterTextY = pageSettings.Margins.FooterPu + centerFooterDescent;
				double centerFooterWidth = boxWidth;
				var centerFooterText = new PdfCellContentLayout(pageSettings, dictionaries, centerFooterTemp,
					centerFooterTextX, centerFooterTextY, centerFooterWidth)
				{
					ScaleAnchorX = centerFooterTextX + centerFooterWidth / 2,
					ScaleAnchorY = centerFooterTextY - centerFooterDescent,
					Name = "CenterFooter"
				};
				AddHeaderFooterTextPart(pageLayout, dictionaries, centerFooterText, HeaderFooterSection.Footer,
					HeaderFooterAlignment.Center, pageSettings, align);
			}

			// right footer cell
			PdfHeaderFooter rightFooterTemp = page.HeaderFooters.Get(ruleType, HeaderFooterSection.Footer,
				HeaderFooterAlignment.Right);
			if (rightFooterTemp != null && !rightFooterTemp.HasImage &&
				ShapeHeaderFooterText(pageSettings, dictionaries, rightFooterTemp, displayedPageNumber, totalPages))
			{
				int lastRightIndex = rightFooterTemp.Content.TextLines.Count - 1;
				double rightFooterDescent = rightFooterTemp.Content.TextLines[lastRightIndex].LargestDescent;
				double rightFooterTextX = boxLeft + boxWidth;
				double rightFooterTextY = pageSettings.Margins.FooterPu + rightFooterDescent;
				var rightFooterText = new PdfCellContentLayout(pageSettings, dictionaries, rightFooterTemp,
					rightFooterTextX, rightFooterTextY)
				{
					ScaleAnchorX = rightFooterTextX,
					ScaleAnchorY = rightFooterTextY - rightFooterDescent,
					Name = "RightFooter"
				};
				AddHeaderFooterTextPart(pageLayout, dictionaries, rightFooterText, HeaderFooterSection.Footer,
					HeaderFooterAlignment.Right, pageSettings, align);
			}

			// 2. image HF cells
			// Image slots share the text slots' box, so they follow the margin alignment too.
			foreach (HeaderFooterSection section in new[] { HeaderFooterSection.Header, HeaderFooterSection.Footer })
			{
				foreach (HeaderFooterAlignment slot in new[]
					{ HeaderFooterAlignment.Left, HeaderFooterAlignment.Center, HeaderFooterAlignment.Right })
				{
					PdfHeaderFooter hf = page.HeaderFooters.Get(ruleType, section, slot);
					if (hf == null || !hf.HasImage)
					{
						continue;
					}
					// Only the numbers are filled in here, because the fragments are split at the
					// image and each side is shaped separately below.
					ApplyPageNumbers(hf, displayedPageNumber, totalPages);
					List<TextFragment> runFrags = hf.Content.TextFragments;
					int imgIndex = hf.ImageFragmentIndex;
					// An index out of range is clamped to the end. With 3 fragments and index 7 it
					// becomes 3, so all text goes left of the image and the right list is empty.
					if (imgIndex < 0 || imgIndex > runFrags.Count)
					{
						imgIndex = runFrags.Count;
					}
					List<TextFragment> leftFrags = runFrags.GetRange(0, imgIndex);
					// When imgIndex equals the count, this range is empty and ShapeHeaderFooterRun
					// returns null with zero metrics.
					List<TextFragment> rightFrags = runFrags.GetRange(imgIndex, runFrags.Count - imgIndex);
					PdfHeaderFooter leftRun = ShapeHeaderFooterRun(pageSettings, dictionaries, leftFrags, section,
						out double leftWidth, out double leftAscent, out double leftDescent);
					PdfHeaderFooter rightRun = ShapeHeaderFooterRun(pageSettings, dictionaries, rightFrags, section,
						out double rightWidth, out double rightAscent, out double rightDescent);
					// An image that cannot be embedded counts as zero size, so the two runs close
					// up and no image item is added.
					bool canEmbed = PdfImageXObject.CanEmbed(hf.ImageBytes);
					double imgWidth = canEmbed ? hf.ImageWidth : 0;
					double imgHeight = canEmbed ? hf.ImageHeight : 0;
					// Example: left 40, image 30 and right 20 give 90. With boxLeft 54 and
					// boxWidth 487, a right slot starts at 451 and a centre slot at 252.5.
					double totalWidth = leftWidth + imgWidth + rightWidth;
					double runStartX;
					switch (slot)
					{
						case HeaderFooterAlignment.Left:
						{
							runStartX = boxLeft;
							break;
						}
						case HeaderFooterAlignment.Right:
						{
							runStartX = boxLeft + boxWidth - totalWidth;
							break;
						}
						default:
						{
							runStartX = boxLeft + (boxWidth - totalWidth) / 2;
							break;
						}
					}
					double maxAscent = Math.Max(leftAscent, rightAscent);
					double maxDescent = Math.Max(leftDescent, rightDescent);
					// The image spans from imgTopY up to this value. For headers its upper edge is
					// on the header line; for footers its lower edge is on the footer margin.
					double imgBottom = section == HeaderFooterSection.Header
						? pageSettings.PageSize.HeightPu - pageSettings.Margins.HeaderPu
						: pageSettings.Margins.FooterPu + imgHeight;
					double imgTopY = imgBottom - imgHeight;
					double baselineY = Math.Min(
						section == HeaderFooterSection.Header
							? pageSettings.PageSize.HeightPu - pageSettings.Margins.HeaderPu - maxAscent
							: pageSettings.Margins.FooterPu + maxDescent,
						imgTopY + maxDescent);
					// All items of the slot go into one part, so they scale together around the
					// slot's pivot.
					var part = new PdfHeaderFooterPart { ScalePivot = HeaderFooterPivot(section, slot, pageSettings, align) };
					double curX = runStartX;
					if (leftRun != null)
					{
						part.Items.Add(PlaceHeaderFooterRun(pageSettings, dictionaries, leftRun, curX, baselineY));
					}
					// When the left run is null its width is 0, so advancing here is harmless.
					curX += leftWidth;
					if (canEmbed)
					{
						part.Items.Add(new PdfImageLayout(curX, imgBottom, imgWidth, imgHeight)
						{
							ImageBytes = hf.ImageBytes,
							IsHeaderFooter = true,
							Name = $"{section}{slot}Image"
						});
					}
					curX += imgWidth;
					if (rightRun != null)
					{
						part.Items.Add(PlaceHeaderFooterRun(pageSettings, dictionaries, rightRun, curX, baselineY));
					}
					// A slot whose text and image both came out empty adds no part.
					if (part.Items.Count > 0)
					{
						pageLayout.HeaderFooterParts.Add(part);
					}
				}
			}
		}

		private static void SubstitutePageNumbers(PdfPageSettings pageSettings, PdfDictionaries dictionaries,
			PdfHeaderFooter hf, int pageNumber, int totalPages)
		{
			// A null slot is left alone; no numbers are written and no shaping is done.
			if (hf == null)
			{
				return;
			}
			ApplyPageNumbers(hf, pageNumber, totalPages);
			PdfTextShaper.ShapeText(pageSettings, dictionaries, hf.Content);
		}

		/// <summary>
		/// Fills in the page numbers, shapes the text, and reports true only when shaping produced
		/// at least one line.
		/// </summary>
		internal static bool ShapeHeaderFooterText(PdfPageSettings pageSettings, PdfDictionaries dictionaries,
			PdfHeaderFooter hf, int pageNumber, int totalPages)
		{
			SubstitutePageNumbers(pageSettings, dictionaries, hf, pageNumber, totalPages);
			return hf.Content != null && hf.Content.TextLines != null && hf.Content.TextLines.Count > 0;
		}

		internal static Vector2 HeaderFooterPivot(HeaderFooterSection section, HeaderFooterAlignment align,
			PdfPageSettings ps, bool alignWithMargins)
		{
			var (boxLeft, boxWidth) = HeaderFooterBox(ps, alignWithMargins);
			// Right slots pivot on the box's right edge, left slots on its left edge, and centre
			// slots on its middle.
			double x = align == HeaderFooterAlignment.Right ? boxLeft + boxWidth : (align == HeaderFooterAlignment.Left ? boxLeft : boxLeft + boxWidth / 2);
			// The pivot y is the header line (page height minus header margin) or the footer
			// margin line.
			double y = section == HeaderFooterSection.Header ? ps.PageSize.HeightPu - ps.Margins.HeaderPu : ps.Margins.FooterPu;
			return new Vector2(x, y);
		}

		internal static (double boxLeft, double boxWidth) HeaderFooterBox(PdfPageSettings ps, bool alignWithMargins)
		{
			if (alignWithMargins)
			{
				// With margin alignment, the box spans from the left margin to the right margin.
				return (ps.Margins.LeftPu, ps.PageSize.WidthPu - ps.Margins.LeftPu - ps.Margins.RightPu);
			}
			// Otherwise a fixed inset of 19.05 mm (0.75 inch, about 54 pt) is used on both sides;
			// on a 595 pt wide page the box is 487 pt wide.
			double buf = UnitConversion.MmToPoints(19.05);
			return (buf, ps.PageSize.WidthPu - 2 * buf);
		}

		internal static void AddHeaderFooterTextPart(PdfPageLayout pageLayout, PdfDictionaries dictionaries,
			PdfCellContentLayout text, HeaderFooterSection section, HeaderFooterAlignment align,
			PdfPageSettings ps, bool alignWithMargins)
		{
			// GidsAndCharMap is called with the dictionaries before the part is stored, as
			// PlaceHeaderFooterRun also does.
			text.IsHeaderFooter = true;
			text.GidsAndCharMap(dictionaries);
			var part = new PdfHeaderFooterPart { ScalePivot = HeaderFooterPivot(section, align, ps, alignWithMargins) };
			part.Items.Add(text);
			pageLayout.HeaderFooterParts.Add(part);
		}

		// replace any page number/amount of pages in the HF text
		internal static void ApplyPageNumbers(PdfHeaderFooter hf, int pageNumber, int totalPages)
		{
			if (hf == null)
			{
				return;
			}
			// Fragment text is overwritten in place, so each call replaces the numbers an earlier
			// page wrote.
			foreach (int index in hf.PageNumberIndexes)
			{
				hf.Content.TextFragments[index].Text = pageNumber.ToString();
			}
			foreach (int index in hf.NumberOfPagesIndexes)
			{
				hf.Content.TextFragments[index].Text = totalPages.ToString();
			}
		}

		/// <summary>
		/// Wraps a fragment list in a new left-aligned PdfHeaderFooter with empty number-index
		/// lists, so nothing is substituted again. It shapes the text and reports the run's width
		/// and vertical extent. It returns null, with all outputs 0, for empty input or when
		/// shaping yields no lines, no line fragments or zero text length.
		/// </summary>
		internal static PdfHeaderFooter ShapeHeaderFooterRun(PdfPageSettings pageSettings, PdfDictionaries dictionaries,
			List<TextFragment> frags, HeaderFooterSection section,
			out double width, out double ascent, out double descent)
		{
			width = 0;
			ascent = 0;
			descent = 0;
			if (frags == null || frags.Count == 0)
			{
				return null;
			}
			var run = new PdfHeaderFooter(frags, new List<int>(), new List<int>(), HeaderFooterType.All,
				HeaderFooterAlignment.Left, section);
			run.Content.ContentAligmnet = new PdfCellAlignmentData
			{ HorizontalAlignment = ExcelHorizontalAlignment.Left };
			PdfTextShaper.ShapeText(pageSettings, dictionaries, run.Content);
			if (run.Content.TextLines == null || run.Content.TextLines.Count == 0
				|| run.Content.TextLines.LineFragments == null || run.Content.TextLines.LineFragments.Count == 0
				|| run.Content.TotalTextLength <= 0)
			{
				return null;
			}
			// Only the first line's metrics are reported, and the caller places the run as a
			// single line.
			width = run.Content.TextLines[0].Width;
			ascent = run.Content.TextLines[0].LargestAscent;
			descent = run.Content.TextLines[0].LargestDescent;
			return run;
		}

		internal static PdfCellContentLayout PlaceHeaderFooterRun(PdfPageSettings pageSettings, PdfDictionaries dictionaries,
			PdfHeaderFooter run, double x, double baselineY)
		{
			// baselineY is passed as the layout's y, the same way the image pass computed it.
			var cell = new PdfCellContentLayout(pageSettings, dictionaries, run, x, baselineY)
			{
				IsHeaderFooter = true
			};
			cell.GidsAndCharMap(dictionaries);
			return cell;
		}
	}
}
