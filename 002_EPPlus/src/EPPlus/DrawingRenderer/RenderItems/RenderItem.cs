using EPPlus.Graphics;

namespace EPPlus.DrawingRenderer.RenderItems
{
    /// <summary>
    /// A named, styled box that can be drawn.
    /// </summary>
    public abstract class RenderItem : BoundingBox
    {
        protected RenderItem()
        {
        }

        protected RenderItem(BoundingBox parent)
        {
            Parent = parent;
        }

        public string Name { get; set; }

        public RenderItemStyle Style { get; } = new RenderItemStyle();
    }
}
