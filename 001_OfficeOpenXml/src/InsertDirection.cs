namespace OfficeOpenXml
{
    /// <summary>
    /// Where ExcelExtensions.Add writes each next value.
    /// </summary>
    public enum InsertDirection
    {
        Down,
        Across
    }
}
