/*
 * One run of text with its font settings, fixed at construction except FontColor, which defaults
 * to black. RenderTextBody lays it out, and the SVG text item writes FontColor as #RRGGBB, which
 * drops the alpha channel.
 */
using OfficeOpenXml.Interfaces.Fonts;
using System.Drawing;

namespace EPPlus.Fonts.OpenType.Integration.DataHolders
{
    public class RichTextFormatSimple : IRichTextFormatSimple
    {
        public RichTextFormatSimple(string text, string fontFamily, double size, bool bold, bool italic)
        {
            Text = text;
            FontFamily = fontFamily;
            Size = size;
            Bold = bold;
            Italic = italic;
        }

        public string Text { get; }
        public string FontFamily { get; }
        public double Size { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        public Color FontColor { get; set; } = Color.Black;
    }
}
