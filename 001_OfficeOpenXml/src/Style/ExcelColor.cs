using System.Drawing;

namespace OfficeOpenXml.Style
{
    public class ExcelColor
    {
        private readonly ExcelRange _range;
        private readonly string _key;

        internal ExcelColor(ExcelRange range, string key)
        {
            _range = range;
            _key = key;
        }

        /// <summary>
        /// The colour as ARGB hex, such as "FFA6A6A6"; null while unset.
        /// </summary>
        public string Rgb { get { return _range.GetStyle<string>(_key, null); } }

        public void SetColor(Color color)
        {
            _range.SetStyle(_key, color.ToArgb().ToString("X8"));
        }
    }
}
