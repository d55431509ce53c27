namespace EPPlus.Graphics.Geometry
{
    /// <summary>
    /// A point or offset. A value type, so assigning one position to another copies it.
    /// </summary>
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }
}
