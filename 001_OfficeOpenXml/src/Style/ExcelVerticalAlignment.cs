namespace OfficeOpenXml.Style
{
    /// <summary>
    /// Vertical alignments; Bottom is the default.
    /// </summary>
    public enum ExcelVerticalAlignment
    {
        Top,
        Bottom
    }
}
