/*
 * Groups a range's style settings. Fill, Border, Font and Numberformat are built new on each
 * access around the same range, so all state lives in the worksheet. The alignments default to
 * General and Bottom.
 */
namespace OfficeOpenXml.Style
{
    /// <summary>
    /// The style of a range: settings reach every cell of it, reads give the top-left cell's.
    /// </summary>
    public class ExcelStyle
    {
        private readonly ExcelRange _range;

        internal ExcelStyle(ExcelRange range)
        {
            _range = range;
        }

        /// <summary>
        /// Nothing is cached: two reads of Font give different objects that read and write the same
        /// settings.
        /// </summary>
        public ExcelFill Fill { get { return new ExcelFill(_range); } }
        public Border Border { get { return new Border(_range); } }
        public ExcelFont Font { get { return new ExcelFont(_range); } }
        public ExcelNumberFormat Numberformat { get { return new ExcelNumberFormat(_range); } }

        public ExcelHorizontalAlignment HorizontalAlignment
        {
            get { return _range.GetStyle("HorizontalAlignment", ExcelHorizontalAlignment.General); }
            set { _range.SetStyle("HorizontalAlignment", value); }
        }

        public ExcelVerticalAlignment VerticalAlignment
        {
            get { return _range.GetStyle("VerticalAlignment", ExcelVerticalAlignment.Bottom); }
            set { _range.SetStyle("VerticalAlignment", value); }
        }
    }
}
