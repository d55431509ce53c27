/*
 * Declares a rectangle render item whose constructor only calls the parameterless base
 * constructor.
 */
using EPPlus.Graphics;
using EPPlusImageRenderer.RenderItems.Geometry;

namespace EPPlus.DrawingRenderer.RenderItems.SvgPresets
{
    internal class SvgRectPreset : RectRenderItem
    {
        public SvgRectPreset() : base()
        {
            
        }
    }
}
