namespace EPPlus.DrawingRenderer.Svg
{
    /// <summary>
    /// Options for SvgShapeRenderer; nothing reads one yet.
    /// </summary>
    internal class SvgRenderOptions
    {
    }
}
