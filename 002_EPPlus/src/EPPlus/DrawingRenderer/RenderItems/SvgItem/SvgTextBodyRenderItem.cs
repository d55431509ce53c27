using EPPlus.DrawingRenderer.Svg;
using EPPlus.Fonts.OpenType;
using EPPlusImageRenderer;

namespace EPPlus.DrawingRenderer.RenderItems.SvgItem
{
    /// <summary>
    /// A text body written as one SVG text element per line.
    /// </summary>
    internal class SvgTextBodyRenderItem : RenderTextBody, IRender<SvgShapeRenderer>
    {
        public SvgTextBodyRenderItem(RenderContext context, GroupRenderItem parent, bool wrapText) : base(context, parent, wrapText)
        {
        }

        void IRender<SvgShapeRenderer>.Render(SvgShapeRenderer renderer)
        {
            foreach (var line in Lines)
            {
                var color = line.Format.FontColor;
                renderer.StartElement("text", null);
                renderer.Attribute("x", Left);
                // SVG places text by its baseline, one ascent below the line's top.
                renderer.Attribute("y", Top + line.Top + OpenTypeFontEngine.Ascent(line.Font));
                // The family measured with, which differs from the one asked for after a fallback.
                renderer.Attribute("font-family", line.Font.Family.Name);
                renderer.Attribute("font-size", line.Font.Size);
                renderer.Attribute("font-weight", line.Format.Bold ? "bold" : "normal");
                renderer.Attribute("font-style", line.Format.Italic ? "italic" : "normal");
                renderer.Attribute("fill", $"#{color.R:X2}{color.G:X2}{color.B:X2}");
                renderer.Text(line.Text);
                renderer.EndElement();
            }
        }
    }
}
