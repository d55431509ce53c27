/*
 * Gives the four sides of a range's border, each as a new ExcelBorderItem. The key prefix of each
 * item, such as "Border.Top", keeps the sides' settings apart in the worksheet's style list.
 */
namespace OfficeOpenXml.Style
{
    public class Border
    {
        private readonly ExcelRange _range;

        internal Border(ExcelRange range)
        {
            _range = range;
        }

        public ExcelBorderItem Top { get { return new ExcelBorderItem(_range, "Border.Top"); } }
        public ExcelBorderItem Bottom { get { return new ExcelBorderItem(_range, "Border.Bottom"); } }
        public ExcelBorderItem Left { get { return new ExcelBorderItem(_range, "Border.Left"); } }
        public ExcelBorderItem Right { get { return new ExcelBorderItem(_range, "Border.Right"); } }
    }
}
