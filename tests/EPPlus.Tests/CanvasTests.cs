using System;
using System.Linq;
using System.Xml.Linq;
using EPPlus.DrawingRenderer.RenderItems.SvgPresets;
using EPPlus.DrawingRenderer.RenderItems.Textbox;
using EPPlus.Fonts.OpenType.Integration.DataHolders;
using Xunit;

namespace EPPlus.Tests
{
    public class CanvasTests
    {
        private static readonly XNamespace Svg = "http://www.w3.org/2000/svg";
        private static readonly RenderPresets[] AllPresets = (RenderPresets[])Enum.GetValues(typeof(RenderPresets));

        private static XElement Render(SvgCanvas canvas)
        {
            return XElement.Parse(canvas.RenderSvgString());
        }

        private static RichTextFormatSimple Bold16(string text, string family)
        {
            return new RichTextFormatSimple(text, family, 16, true, false);
        }

        [Fact]
        public void CanvasWritesItsPresetsAsSvg()
        {
            var canvas = new SvgCanvas(300, 200);
            foreach (var preset in AllPresets)
                canvas.AddRenderItem(preset, 30);

            var svg = Render(canvas);
            var items = svg.Elements().ToList();

            Assert.Equal("300", (string)svg.Attribute("width"));
            Assert.Equal(new[] { "rect", "rect", "ellipse", "g", "g" }, items.Select(e => e.Name.LocalName));
            Assert.Equal(new[] { "aliceBlue", "darkGreen", "darkBlue" }, items.Take(3).Select(e => (string)e.Attribute("fill")));
            Assert.Equal("translate(10,10) rotate(45,20,20)", (string)items[3].Attribute("transform"));
            Assert.Equal("translate(150,100)", (string)items[4].Attribute("transform"));
            Assert.Contains(items[4].Descendants(Svg + "g"), g => ((string)g.Attribute("transform")).Contains("rotate(30,"));
            var texts = items[4].Descendants(Svg + "text").ToList();
            Assert.Equal(new[] { "My Text", "Second paragraph" }, texts.Select(t => t.Value));
            Assert.Equal(new[] { "bold", "#006400" }, new[] { (string)texts[1].Attribute("font-weight"), (string)texts[1].Attribute("fill") });
        }

        [Fact]
        public void OneTimePresetsAppearOnceAndRenderingRepeats()
        {
            var canvas = new SvgCanvas(200, 200);
            foreach (var preset in AllPresets.Concat(AllPresets))
                canvas.AddRenderItem(preset);

            var svg = canvas.RenderSvgString();

            Assert.Equal(svg, canvas.RenderSvgString());
            // Background, rectangle, circle and rotated group once; both text containers.
            Assert.Equal(6, XElement.Parse(svg).Elements().Count());
        }

        [Fact]
        public void ClearChildrenLeavesTheBackgroundAndPresetsStaySpent()
        {
            var canvas = new SvgCanvas(100, 100);
            canvas.AddRenderItem(RenderPresets.Rectangle);
            canvas.AddRenderItem(RenderPresets.TextContainer);

            canvas.ClearChildren();
            canvas.AddRenderItem(RenderPresets.Rectangle);

            var only = Assert.Single(Render(canvas).Elements());
            Assert.Equal("aliceBlue", (string)only.Attribute("fill"));
        }

        [Fact]
        public void TextContainerSizesItselfToItsText()
        {
            var box = new TextContainer(new SvgCanvas(400, 300));
            box.AddText("My Text");
            var width = box.Width;
            var height = box.Height;

            box.AddRichText(Bold16("Second paragraph", "DejaVu Sans"));

            Assert.True(box.Width > width);
            Assert.True(box.Height > height);
            Assert.Equal(box.Width, box.GetActualWidth(), 6);
            Assert.Equal(box.Height, box.GetActualHeight(), 6);
            Assert.Equal("GoldenRod", box.GetStyleBg().FillColor);
        }

        [Fact]
        public void MarginsWidenTheBox()
        {
            var box = new TextContainer(new SvgCanvas(400, 300));
            box.AddText("My Text");
            var width = box.Width;
            var height = box.Height;

            box.LeftMargin = 5;
            box.RightMargin = 7;
            box.TopMargin = 3;
            box.BottomMargin = 4;

            Assert.Equal(width + 12, box.Width, 6);
            Assert.Equal(height + 7, box.Height, 6);
        }

        [Fact]
        public void InnerRotationOfNinetySwapsWidthAndHeight()
        {
            var box = new TextContainer(new SvgCanvas(400, 300));
            box.AddText("My Text");
            var width = box.Width;
            var height = box.Height;

            box.InnerRotation = 90;

            Assert.Equal(height, box.Width, 6);
            Assert.Equal(width, box.Height, 6);
        }

        [Fact]
        public void MiddleAnchorTurnsAboutTheCentreAndTopLeftAboutTheCorner()
        {
            double[] TurnedBackground(bool middle, out TextContainer box)
            {
                var canvas = new SvgCanvas(400, 300);
                box = new TextContainer(canvas);
                box.AddText("My Text");
                box.Left = 150;
                box.Top = 100;
                box.SetRotation(RotationAnchor.Middle);
                if (!middle)
                    box.SetRotation(RotationAnchor.TopLeft);
                box.InnerRotation = 90;
                var rect = Render(canvas).Element(Svg + "g").Element(Svg + "g").Element(Svg + "rect");
                return new[] { "x", "y", "width", "height" }.Select(a => (double)rect.Attribute(a)).ToArray();
            }

            var corner = TurnedBackground(false, out _);
            var centre = TurnedBackground(true, out var centreBox);

            // In the box's own coordinates, wherever it stands: about the corner it swings to the left of
            // it, even after the middle was chosen once; about the middle its centre stays.
            Assert.Equal(0, corner[0] + corner[2], 6);
            Assert.Equal(0, corner[1], 6);
            Assert.Equal(centreBox.GetActualWidth() / 2, centre[0] + centre[2] / 2, 6);
            Assert.Equal(centreBox.GetActualHeight() / 2, centre[1] + centre[3] / 2, 6);
        }

        [Fact]
        public void AlignBottomAndTopWithYPosPutTheBoxAboveAndBelowTheContainersY()
        {
            var box = new TextContainer(new SvgCanvas(400, 300));
            box.Top = 50;
            box.AddText("My Text");

            box.AlignBottomWithYPos();
            Assert.Equal(-box.GetActualHeight(), box.ChildObjects[0].Top, 6);

            box.AlignTopWithYPos();
            Assert.Equal(0, box.ChildObjects[0].Top, 6);
        }

        [Fact]
        public void TextWrapsAtTheCanvasWidth()
        {
            var canvas = new SvgCanvas(80, 100);
            var box = new TextContainer(canvas);

            box.AddRichText(Bold16("Second paragraph", "DejaVu Sans"));

            Assert.Equal(new[] { "Second", "paragraph" }, Render(canvas).Descendants(Svg + "text").Select(t => t.Value));
        }

        [Fact]
        public void MissingFamilyIsMeasuredAndWrittenWithAnInstalledOne()
        {
            var canvas = new SvgCanvas(400, 300);
            var missing = new TextContainer(canvas);
            missing.AddRichText(Bold16("Second paragraph", "Archivo Narrow"));
            var family = (string)Render(canvas).Descendants(Svg + "text").Single().Attribute("font-family");

            var installed = new TextContainer(canvas);
            installed.AddRichText(Bold16("Second paragraph", family));

            Assert.NotEqual("Archivo Narrow", family);
            Assert.Equal(installed.Width, missing.Width, 6);
        }
    }
}
