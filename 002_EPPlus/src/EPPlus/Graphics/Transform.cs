using EPPlus.Graphics.Geometry;
using System;

namespace EPPlus.Graphics
{
    /// <summary>
    /// A position and a rotation in the parent's coordinates.
    /// </summary>
    public class Transform
    {
        private Transform _parent;

        /// <summary>
        /// Setting it takes the item off the old parent's children and puts it on the new one's.
        /// </summary>
        public Transform Parent
        {
            get { return _parent; }
            set
            {
                if (value == _parent)
                    return;
                _parent?.RemoveChild(this);
                _parent = value;
                _parent?.AddChild(this);
            }
        }

        public Vector2 Position { get; set; }

        public virtual double Left
        {
            get { return Position.X; }
            set { Position = new Vector2(value, Position.Y); }
        }

        public virtual double Top
        {
            get { return Position.Y; }
            set { Position = new Vector2(Position.X, value); }
        }

        /// <summary>
        /// Degrees, clockwise on screen (y grows downwards).
        /// </summary>
        public double LocalRotation { get; set; }

        /// <summary>
        /// The pivot in this item's own coordinates; null turns the item about its origin.
        /// </summary>
        public Transform RotationPoint { get; set; }

        public virtual Vector2 Size
        {
            get { return new Vector2(); }
        }

        internal Vector2 Pivot
        {
            get { return RotationPoint == null ? new Vector2() : RotationPoint.Position; }
        }

        // Only groups keep a list of their children.
        internal virtual void AddChild(Transform child)
        {
        }

        internal virtual void RemoveChild(Transform child)
        {
        }

        /// <summary>
        /// Maps a point in this item's coordinates to its parent's: turned about the pivot, then
        /// moved by Position.
        /// </summary>
        internal Vector2 ToParent(Vector2 point)
        {
            var angle = LocalRotation * Math.PI / 180;
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);
            var pivot = Pivot;
            var dx = point.X - pivot.X;
            var dy = point.Y - pivot.Y;
            return new Vector2(Position.X + pivot.X + dx * cos - dy * sin,
                               Position.Y + pivot.Y + dx * sin + dy * cos);
        }
    }
}
