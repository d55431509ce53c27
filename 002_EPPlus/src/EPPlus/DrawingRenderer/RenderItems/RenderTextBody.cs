using EPPlus.Fonts.OpenType;
using EPPlus.Fonts.OpenType.Integration.DataHolders;
using OfficeOpenXml.Interfaces.Fonts;
using SixLabors.Fonts;
using System;
using System.Collections.Generic;

namespace EPPlus.DrawingRenderer.RenderItems
{
    /// <summary>
    /// Paragraphs of text, each starting a new line, laid out with measured fonts.
    /// </summary>
    public abstract class RenderTextBody : RenderItem
    {
        // Plain-text paragraphs use the spreadsheet default font; when missing it falls back.
        private const string DefaultFontFamily = "Calibri";
        private const double DefaultFontSize = 11;

        private readonly RenderContext _context;
        private readonly bool _wrapText;
        private readonly List<IRichTextFormatSimple> _paragraphs = new List<IRichTextFormatSimple>();

        /// <param name="wrapText">Break paragraphs between words to keep lines within MaxWidth.</param>
        protected RenderTextBody(RenderContext context, GroupRenderItem parent, bool wrapText) : base(parent)
        {
            _context = context;
            _wrapText = wrapText;
        }

        public double MaxWidth { get; set; } = double.PositiveInfinity;

        /// <summary>
        /// Lines that would end below this are left out; the first line always stays.
        /// </summary>
        public double MaxHeight { get; set; } = double.PositiveInfinity;

        internal List<Line> Lines { get; } = new List<Line>();

        public void AddParagraph(string text)
        {
            AddParagraph(new RichTextFormatSimple(text, DefaultFontFamily, DefaultFontSize, false, false));
        }

        public void AddParagraph(IRichTextFormatSimple paragraph)
        {
            _paragraphs.Add(paragraph);
        }

        /// <summary>
        /// Lays the paragraphs out as lines again; with <paramref name="sizeToText"/> the body's
        /// Width and Height become the size of those lines.
        /// </summary>
        public void RecalculateParagraphs(bool sizeToText)
        {
            var engine = _context.FontEngine;
            Lines.Clear();
            double width = 0, top = 0;
            foreach (var paragraph in _paragraphs)
            {
                var font = engine.GetFont(paragraph.FontFamily, paragraph.Size, paragraph.Bold, paragraph.Italic);
                var lineHeight = OpenTypeFontEngine.LineHeight(font);
                foreach (var text in SplitLines(paragraph.Text, font))
                {
                    if (Lines.Count > 0 && top + lineHeight > MaxHeight)
                        break;
                    Lines.Add(new Line(text, paragraph, font, top));
                    width = Math.Max(width, OpenTypeFontEngine.MeasureWidth(font, text));
                    top += lineHeight;
                }
            }
            if (sizeToText)
            {
                Width = width;
                Height = top;
            }
        }

        private IEnumerable<string> SplitLines(string text, Font font)
        {
            if (!_wrapText)
            {
                yield return text;
                yield break;
            }
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                // A word wider than MaxWidth on its own still gets a line.
                if (line.Length > 0 && OpenTypeFontEngine.MeasureWidth(font, candidate) > MaxWidth)
                {
                    yield return line;
                    candidate = word;
                }
                line = candidate;
            }
            yield return line;
        }

        /// <summary>
        /// One laid-out line; Top is its distance below the body's top.
        /// </summary>
        internal class Line
        {
            public Line(string text, IRichTextFormatSimple format, Font font, double top)
            {
                Text = text;
                Format = format;
                Font = font;
                Top = top;
            }

            public string Text { get; }
            public IRichTextFormatSimple Format { get; }
            public Font Font { get; }
            public double Top { get; }
        }
    }
}
