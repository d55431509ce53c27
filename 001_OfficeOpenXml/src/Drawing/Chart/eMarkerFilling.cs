/*
 * Enumerates three marker fill modes: automatic, no fill, solid.
 */
namespace OfficeOpenXml.Drawing.Chart
{
    public enum eMarkerFilling
    {
        automatic,
        noFill,
        solid
    }
}
