/*
 * Draws an item as an SVG rect at its Left and Top, with its Width and Height, filled as its Style
 * says. It draws no children and writes no rotation.
 */
using EPPlus.DrawingRenderer.Svg;
using EPPlus.Graphics;
using EPPlusImageRenderer;

namespace EPPlus.DrawingRenderer.RenderItems
{
    internal class RectRenderItem : RenderItem, IRender<SvgShapeRenderer>
    {
        public RectRenderItem()
        {
        }

        public RectRenderItem(BoundingBox parent) : base(parent)
        {
        }

        void IRender<SvgShapeRenderer>.Render(SvgShapeRenderer renderer)
        {
            renderer.StartElement("rect", Style);
            renderer.Attribute("x", Left);
            renderer.Attribute("y", Top);
            renderer.Attribute("width", Width);
            renderer.Attribute("height", Height);
            renderer.EndElement();
        }
    }
}
