using EPPlus.Graphics.Geometry;
using System;
using System.Collections.Generic;

namespace EPPlus.Graphics
{
    /// <summary>
    /// A transform with a size: the rectangle from its origin to Width, Height.
    /// </summary>
    public class BoundingBox : Transform
    {
        private double _width;
        private double _height;

        public virtual double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public double Bottom
        {
            get { return Top + Height; }
        }

        public override Vector2 Size
        {
            get { return new Vector2(Width, Height); }
        }

        /// <summary>
        /// The axis-aligned box, in the root's (the canvas's) coordinates, around this item's
        /// rectangle after its own and every ancestor's translation and rotation.
        /// </summary>
        public BoundingBox GetGlobalBoundingbox()
        {
            return Around(Corners(null));
        }

        /// <summary>
        /// Puts the pivot at the centre. A rotation of NaN keeps the current rotation.
        /// </summary>
        public void SetRotationPointToCenterOfGroup(double rotation)
        {
            var center = GetCenter();
            RotationPoint = new TranformPoint(center.X, center.Y);
            if (!double.IsNaN(rotation))
                LocalRotation = rotation;
        }

        protected virtual Vector2 GetCenter()
        {
            return new Vector2(Width / 2, Height / 2);
        }

        /// <summary>
        /// The rectangle's corners carried up through this item and its ancestors, stopping below
        /// <paramref name="top"/> (null goes up to the root).
        /// </summary>
        internal IEnumerable<Vector2> Corners(Transform top)
        {
            var corners = new[] { new Vector2(0, 0), new Vector2(Width, 0), new Vector2(0, Height), new Vector2(Width, Height) };
            foreach (var corner in corners)
            {
                var point = corner;
                for (Transform t = this; t != top; t = t.Parent)
                    point = t.ToParent(point);
                yield return point;
            }
        }

        internal static BoundingBox Around(IEnumerable<Vector2> points)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in points)
            {
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }
            return new BoundingBox { Position = new Vector2(minX, minY), Width = maxX - minX, Height = maxY - minY };
        }
    }
}
