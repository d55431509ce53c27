namespace OfficeOpenXml.Style
{
    /// <summary>
    /// Border line styles; None is the default.
    /// </summary>
    public enum ExcelBorderStyle
    {
        None,
        Thin
    }
}
