namespace EPPlus.Graphics.Geometry
{
    /// <summary>
    /// A bare transform at a point, used as a rotation pivot or as a temporary parent.
    /// </summary>
    internal class TranformPoint : Transform
    {
        public TranformPoint(double x, double y)
        {
            Position = new Vector2(x, y);
        }
    }
}
