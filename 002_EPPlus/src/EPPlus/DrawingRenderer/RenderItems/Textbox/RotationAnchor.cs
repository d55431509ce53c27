/*
 * Rotation anchors, top-left or middle, with values that start at one.
 */
namespace EPPlus.DrawingRenderer.RenderItems.Textbox
{
    public enum RotationAnchor
    {
        TopLeft = 1,
        Middle = 2,
    }
}
