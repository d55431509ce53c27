namespace OfficeOpenXml.Style
{
    /// <summary>
    /// Fill patterns; None is the default.
    /// </summary>
    public enum ExcelFillStyle
    {
        None,
        Solid
    }
}
