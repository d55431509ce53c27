/*
 * Fill settings of a range, kept under "Fill.PatternType" (None when unset) and
 * "Fill.BackgroundColor", whose colour ExcelColor stores as ARGB hex.
 */
namespace OfficeOpenXml.Style
{
    public class ExcelFill
    {
        private readonly ExcelRange _range;

        internal ExcelFill(ExcelRange range)
        {
            _range = range;
        }

        public ExcelFillStyle PatternType
        {
            get { return _range.GetStyle("Fill.PatternType", ExcelFillStyle.None); }
            set { _range.SetStyle("Fill.PatternType", value); }
        }

        public ExcelColor BackgroundColor { get { return new ExcelColor(_range, "Fill.BackgroundColor"); } }
    }
}
