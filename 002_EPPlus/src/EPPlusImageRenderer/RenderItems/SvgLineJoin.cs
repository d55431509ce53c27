/*
 * Line join styles that mirror the keywords of SVG's stroke-linejoin property.
 */
namespace EPPlusImageRenderer.RenderItems
{
    internal enum SvgLineJoin
    {
        Arcs,
        Bevel,
        Miter,
        MiterClip,
        Round
    }
}
