/*
 * Font settings of a range. Size defaults to 11 and Bold to false when no setting covers the
 * top-left cell; a value that is set applies to the whole range.
 */
namespace OfficeOpenXml.Style
{
    public class ExcelFont
    {
        private readonly ExcelRange _range;

        internal ExcelFont(ExcelRange range)
        {
            _range = range;
        }

        public float Size
        {
            get { return _range.GetStyle("Font.Size", 11f); }
            set { _range.SetStyle("Font.Size", value); }
        }

        public bool Bold
        {
            get { return _range.GetStyle("Font.Bold", false); }
            set { _range.SetStyle("Font.Bold", value); }
        }
    }
}
