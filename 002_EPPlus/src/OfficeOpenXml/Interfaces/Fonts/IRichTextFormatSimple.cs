using System.Drawing;

namespace OfficeOpenXml.Interfaces.Fonts
{
    /// <summary>
    /// A run of text with one font, size, weight, slant and colour.
    /// </summary>
    public interface IRichTextFormatSimple
    {
        string Text { get; }
        string FontFamily { get; }
        double Size { get; }
        bool Bold { get; }
        bool Italic { get; }
        Color FontColor { get; }
    }
}
