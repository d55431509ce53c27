namespace EPPlus.DrawingRenderer.RenderItems
{
    /// <summary>
    /// How an item is filled: FillColor is an SVG colour as written (null leaves it out).
    /// </summary>
    public class RenderItemStyle
    {
        public string FillColor { get; set; }
        public double FillOpacity { get; set; } = 1;
    }
}
