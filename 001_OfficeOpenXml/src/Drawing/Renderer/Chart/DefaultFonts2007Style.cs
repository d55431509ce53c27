/*
 * Holds shared preset fonts used to measure chart text, one per chart element, with no family name
 * set.
 */
using OfficeOpenXml.Interfaces.Drawing.Text;
namespace OfficeOpenXml.Drawing.Renderer.Chart
{
    internal class DefaultFonts2007Style
    {
        /// <summary>
        /// Only the references are read-only; Size is set through a settable property, so a change
        /// to one instance would reach every caller sharing it.
        /// </summary>
        internal readonly static MeasurementFont Base = new MeasurementFont { Size = 10f };
        /// <summary>
        /// Title is the largest entry and, with AxisTitle, one of two bold ones.
        /// </summary>
        internal readonly static MeasurementFont Title = new MeasurementFont { Size = 18f, Style = MeasurementFontStyles.Bold };
        internal readonly static MeasurementFont AxisTitle = new MeasurementFont { Size = 10f, Style = MeasurementFontStyles.Bold };
        internal readonly static MeasurementFont Axis = new MeasurementFont { Size = 10f };
        internal readonly static MeasurementFont Legend = new MeasurementFont { Size = 10f };
        internal readonly static MeasurementFont DataTable = new MeasurementFont { Size = 10f };
        internal readonly static MeasurementFont DataLabels = new MeasurementFont { Size = 10f };
        internal readonly static MeasurementFont Shape = new MeasurementFont { Size = 11.0f };
    }
}
