/*
 * One side of a border. Style is stored under the prefix plus ".Style" and defaults to None. Color
 * is stored under the prefix plus ".Color". Both apply to the same range.
 */
namespace OfficeOpenXml.Style
{
    public class ExcelBorderItem
    {
        private readonly ExcelRange _range;
        private readonly string _key;

        internal ExcelBorderItem(ExcelRange range, string key)
        {
            _range = range;
            _key = key;
        }

        public ExcelBorderStyle Style
        {
            get { return _range.GetStyle(_key + ".Style", ExcelBorderStyle.None); }
            set { _range.SetStyle(_key + ".Style", value); }
        }

        public ExcelColor Color { get { return new ExcelColor(_range, _key + ".Color"); } }
    }
}
