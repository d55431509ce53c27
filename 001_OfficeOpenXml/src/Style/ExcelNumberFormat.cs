/*
 * The number format of a range, "General" when unset. ExcelRange.Text uses it to format values.
 */
namespace OfficeOpenXml.Style
{
    public class ExcelNumberFormat
    {
        private readonly ExcelRange _range;

        internal ExcelNumberFormat(ExcelRange range)
        {
            _range = range;
        }

        public string Format
        {
            get { return _range.GetStyle("Numberformat.Format", "General"); }
            set { _range.SetStyle("Numberformat.Format", value); }
        }
    }
}
