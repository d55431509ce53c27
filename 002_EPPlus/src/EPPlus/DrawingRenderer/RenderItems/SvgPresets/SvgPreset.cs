/*
 * Abstract generic base that holds width and height for a preset of a render-item type.
 */
namespace EPPlus.DrawingRenderer.RenderItems.SvgPresets
{
    internal abstract class SvgPreset<T> where T : RenderItem
    {
        internal double width;
        internal double height;
        protected SvgPreset()
        {

        }
    }
}
