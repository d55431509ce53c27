using EPPlus.DrawingRenderer.RenderItems;
using EPPlus.DrawingRenderer.Svg;
using EPPlus.Graphics;

namespace EPPlusImageRenderer.RenderItems.Geometry
{
    /// <summary>
    /// An ellipse filling its box, so the box runs from Left, Top to twice the radii.
    /// </summary>
    internal class EllipseRenderItem : RenderItem, IRender<SvgShapeRenderer>
    {
        public EllipseRenderItem(BoundingBox parent) : base(parent)
        {
        }

        public double Rx
        {
            get { return Width / 2; }
            set { Width = value * 2; }
        }

        public double Ry
        {
            get { return Height / 2; }
            set { Height = value * 2; }
        }

        void IRender<SvgShapeRenderer>.Render(SvgShapeRenderer renderer)
        {
            renderer.StartElement("ellipse", Style);
            renderer.Attribute("cx", Left + Rx);
            renderer.Attribute("cy", Top + Ry);
            renderer.Attribute("rx", Rx);
            renderer.Attribute("ry", Ry);
            renderer.EndElement();
        }
    }
}
