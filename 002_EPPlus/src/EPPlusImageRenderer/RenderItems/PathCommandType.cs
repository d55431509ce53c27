/*
 * Path command kinds stored as bytes, numbered in order except End, which is 0xFF.
 */
namespace EPPlusImageRenderer.RenderItems
{
    public enum PathCommandType : byte
    {
        Move,
        Line,
        HorizontalLine,
        VerticalLine,
        CubicBézier,
        QuadraticBézier,
        Arc,
        End = 0xFF
    }
}
