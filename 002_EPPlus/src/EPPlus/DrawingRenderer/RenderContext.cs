using EPPlus.Fonts.OpenType;
using System;

namespace EPPlus.DrawingRenderer
{
    /// <summary>
    /// Gives text bodies the font engine they measure with.
    /// </summary>
    public class RenderContext
    {
        private readonly Func<OpenTypeFontEngine> _fontEngine;

        internal RenderContext(Func<OpenTypeFontEngine> fontEngine)
        {
            _fontEngine = fontEngine;
        }

        internal OpenTypeFontEngine FontEngine
        {
            get { return _fontEngine(); }
        }
    }
}
