using SixLabors.Fonts;
using System;
using System.Linq;

namespace EPPlus.Fonts.OpenType
{
    /// <summary>
    /// Finds fonts and measures text, handing both to SixLabors.Fonts. Sizes are points, measured at
    /// 72 dpi, so one point is one SVG unit.
    /// </summary>
    internal class OpenTypeFontEngine
    {
        // Used when the family asked for is not installed; if it is missing too, any installed one.
        private const string FallbackFamily = "DejaVu Sans";
        private readonly IReadOnlyFontCollection _fonts;

        public OpenTypeFontEngine(Action<OpenTypeFontEngineOptions> configure)
        {
            var options = new OpenTypeFontEngineOptions();
            configure(options);
            _fonts = options.SearchSystemDirectories ? SystemFonts.Collection : new FontCollection();
        }

        internal Font GetFont(string family, double size, bool bold, bool italic)
        {
            FontFamily found;
            if (!_fonts.TryGet(family, out found) && !_fonts.TryGet(FallbackFamily, out found))
                found = _fonts.Families.First();
            var style = bold ? (italic ? FontStyle.BoldItalic : FontStyle.Bold) : (italic ? FontStyle.Italic : FontStyle.Regular);
            return found.CreateFont((float)size, style);
        }

        internal static double MeasureWidth(Font font, string text)
        {
            return TextMeasurer.MeasureAdvance(text, new TextOptions(font)).Width;
        }

        internal static double LineHeight(Font font)
        {
            return FromFontUnits(font, font.FontMetrics.HorizontalMetrics.LineHeight);
        }

        internal static double Ascent(Font font)
        {
            return FromFontUnits(font, font.FontMetrics.HorizontalMetrics.Ascender);
        }

        private static double FromFontUnits(Font font, double units)
        {
            return units * font.Size / font.FontMetrics.UnitsPerEm;
        }
    }
}
