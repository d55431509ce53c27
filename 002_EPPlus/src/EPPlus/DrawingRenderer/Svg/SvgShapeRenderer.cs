/*
 * Writes an SVG document into a caller's StringBuilder with an XmlWriter. Render opens the writer,
 * writes the root svg element at the canvas size and lets each item write its own elements through
 * the helper methods. Disposing the writer then flushes the markup into the builder. The helpers
 * use the writer that Render sets, so items must call them from within Render.
 */
using EPPlus.DrawingRenderer.RenderItems;
using EPPlus.Graphics;
using EPPlusImageRenderer;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace EPPlus.DrawingRenderer.Svg
{
    /// <summary>
    /// Writes items as one SVG document the canvas's size; each item writes its own element
    /// through IRender.
    /// </summary>
    internal class SvgShapeRenderer
    {
        private const string SvgNamespace = "http://www.w3.org/2000/svg";
        private readonly BoundingBox _canvas;
        private readonly StringBuilder _output;
        private XmlWriter _writer;

        public SvgShapeRenderer(BoundingBox canvas, StringBuilder output, SvgRenderOptions options)
        {
            _canvas = canvas;
            _output = output;
        }

        public void Render(IEnumerable<RenderItem> items)
        {
            // With no XML declaration, the output starts with the svg element.
            using (_writer = XmlWriter.Create(_output, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                StartElement("svg", null);
                Attribute("width", _canvas.Width);
                Attribute("height", _canvas.Height);
                RenderItems(items);
                EndElement();
            }
        }

        internal void RenderItems(IEnumerable<RenderItem> items)
        {
            // The cast is explicit in foreach, so an item that does not implement
            // IRender<SvgShapeRenderer> throws InvalidCastException.
            foreach (IRender<SvgShapeRenderer> item in items)
                item.Render(this);
        }

        internal void StartElement(string name, RenderItemStyle style)
        {
            // Every element takes the SVG namespace, so the writer declares it once, on the root.
            _writer.WriteStartElement(name, SvgNamespace);
            if (style?.FillColor != null)
                Attribute("fill", style.FillColor);
            // An opacity of 1 is the SVG default, so it is left out.
            if (style != null && style.FillOpacity != 1)
                Attribute("fill-opacity", style.FillOpacity);
        }

        internal void Attribute(string name, string value)
        {
            _writer.WriteAttributeString(name, value);
        }

        internal void Attribute(string name, double value)
        {
            // XmlConvert writes culture-invariant text, so 12.5 becomes "12.5" in any culture.
            _writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        internal void Text(string text)
        {
            _writer.WriteString(text);
        }

        internal void EndElement()
        {
            _writer.WriteEndElement();
        }
    }
}
