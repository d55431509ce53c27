using EPPlus.DrawingRenderer.Svg;
using EPPlus.Graphics;
using EPPlus.Graphics.Geometry;
using EPPlusImageRenderer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPPlus.DrawingRenderer.RenderItems
{
    /// <summary>
    /// An item that holds other items, drawn in their order in ChildObjects.
    /// </summary>
    public class GroupRenderItem : RenderItem, IRender<SvgShapeRenderer>
    {
        public GroupRenderItem()
        {
        }

        public GroupRenderItem(BoundingBox parent) : base(parent)
        {
        }

        public GroupRenderItem(BoundingBox parent, double rotation, Transform rotationPoint = null) : base(parent)
        {
            LocalRotation = rotation;
            RotationPoint = rotationPoint;
        }

        public List<RenderItem> ChildObjects { get; } = new List<RenderItem>();

        /// <summary>
        /// Makes this group the item's parent; an item already in it stays where it is.
        /// </summary>
        public void AddChildItem(RenderItem item)
        {
            item.Parent = this;
        }

        internal override void AddChild(Transform child)
        {
            if (child is RenderItem item)
                ChildObjects.Add(item);
        }

        internal override void RemoveChild(Transform child)
        {
            ChildObjects.Remove(child as RenderItem);
        }

        /// <summary>
        /// The centre of the box around the children, in this group's coordinates.
        /// </summary>
        protected override Vector2 GetCenter()
        {
            if (ChildObjects.Count == 0)
                return base.GetCenter();
            var box = Around(ChildObjects.SelectMany(child => child.Corners(this)));
            return new Vector2(box.Left + box.Width / 2, box.Top + box.Height / 2);
        }

        void IRender<SvgShapeRenderer>.Render(SvgShapeRenderer renderer)
        {
            renderer.StartElement("g", Style);
            var transform = FormattableString.Invariant($"translate({Left},{Top})");
            if (LocalRotation != 0)
                transform += FormattableString.Invariant($" rotate({LocalRotation},{Pivot.X},{Pivot.Y})");
            renderer.Attribute("transform", transform);
            renderer.RenderItems(ChildObjects);
            renderer.EndElement();
        }
    }
}
