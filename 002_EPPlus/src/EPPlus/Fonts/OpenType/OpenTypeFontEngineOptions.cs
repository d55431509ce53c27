namespace EPPlus.Fonts.OpenType
{
    internal class OpenTypeFontEngineOptions
    {
        /// <summary>
        /// Look for fonts among those installed on the system.
        /// </summary>
        public bool SearchSystemDirectories { get; set; }
    }
}
