namespace OfficeOpenXml.Style
{
    /// <summary>
    /// Horizontal alignments; General is the default.
    /// </summary>
    public enum ExcelHorizontalAlignment
    {
        General,
        Left,
        Center,
        Right
    }
}
