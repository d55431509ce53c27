/*
 * Lists the preset shapes that SvgCanvas.AddRenderItem can add to a canvas.
 */
namespace EPPlus.DrawingRenderer.RenderItems.SvgPresets
{
    public enum RenderPresets
    {
        Rectangle,
        Circle,
        RotatedContainer,
        TextContainer
    }
}
