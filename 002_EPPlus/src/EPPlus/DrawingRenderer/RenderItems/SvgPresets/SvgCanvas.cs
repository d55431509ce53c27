/*
 * Builds a canvas of sample render items and serializes it to an SVG string. The constructor sizes
 * the canvas and creates a background rectangle with the canvas as its parent. AddRenderItem sends
 * each preset to a private builder, which creates items with the canvas, or a nested group, as
 * their parent. RenderSvgString then passes the canvas and its ChildObjects to an
 * SvgShapeRenderer. The rectangle, circle and rotated-container presets are guarded by flags, so
 * each is built at most once per canvas. Text containers can be added any number of times.
 */
using EPPlus.DrawingRenderer.Svg;
using EPPlus.Fonts.OpenType.Integration.DataHolders;
using EPPlus.Graphics;
using System.Drawing;
using System.Text;
using EPPlus.DrawingRenderer.RenderItems.Textbox;
using EPPlusImageRenderer.RenderItems.Geometry;

namespace EPPlus.DrawingRenderer.RenderItems.SvgPresets
{
    public class SvgCanvas : GroupRenderItem
    {
        public SvgCanvas(double width, double height) : base()
        {
            Width = width;
            Height = height;
            backgroundRect = new RectRenderItem(this);
            backgroundRect.Width = width;
            backgroundRect.Height = height;
            backgroundRect.Style.FillColor = "aliceBlue";
        }
        /// <summary>
        /// Each call starts with a new StringBuilder and default SvgRenderOptions, so the output
        /// reflects only the current children.
        /// </summary>
        public string RenderSvgString()
        {
            var sb = new StringBuilder();
            var options = new SvgRenderOptions();

            var renderer = new SvgShapeRenderer(this, sb, options);
            renderer.Render(ChildObjects);

            return sb.ToString();
        }

        private RectRenderItem backgroundRect;
        /// <summary>
        /// These flags are only set, never reset, so ClearChildren does not let the guarded presets
        /// be built again.
        /// </summary>
        private bool rotatedContainerIsAdded;
        private bool rectAdded;
        private bool circleAdded;

        void AddRect()
        {
            if (rectAdded)
                return;
            rectAdded = true;
            var rect = new RectRenderItem(this);
            rect.Style.FillColor = "darkGreen";
            rect.Width = 25;
            rect.Height = 25;
        }

        void AddCircle()
        {
            if (circleAdded)
                return;
            circleAdded = true;
            var circle = new EllipseRenderItem(this);
            circle.Style.FillColor = "darkBlue";
            circle.Rx = 10;
            circle.Ry = 10;
        }

        void AddRotatingContainer()
        {
            if (rotatedContainerIsAdded)
                return;
            rotatedContainerIsAdded = true;

            // The group is created with 45 as its second argument and placed at 10,10 within the
            // canvas.
            var group = new GroupRenderItem(this, 45) { Left = 10, Top = 10 };
            var r = new RectRenderItem(group);
            r.Style.FillColor = "red";
            r.Style.FillOpacity = 0.2;
            r.Width = 20;
            r.Height = 20;
            group.AddChildItem(r);

            var r2 = new RectRenderItem(group);
            r2.Style.FillColor = "blue";
            r2.Style.FillOpacity = 0.2;
            r2.Width = 20;
            r2.Height = 20;
            r2.Left = 20;
            r2.Top = 20;
            group.AddChildItem(r2);

            // Called after r and r2 are added to the group and before r3 exists.
            group.SetRotationPointToCenterOfGroup(double.NaN);

            var r3 = new RectRenderItem(group);
            r3.Style.FillColor = "green";
            r3.Style.FillOpacity = 0.8;
            r3.Width = 6;
            r3.Height = 6;
            // The left edge is 30 - 6/2 = 27, so the 6x6 square spans 27 to 33 and is centred at
            // 30. That is the centre of r2 (20 + 20/2).
            r3.Left = 30 - r3.Width / 2;
            r3.Top = 30 - r3.Height / 2;
        }

        private void AddTextContainer(double rotation) 
        {
            var container = new TextContainer(this);
            container.AddText("My Text");
            var d = new RichTextFormatSimple("Second paragraph", "Archivo Narrow", 16, true,false);
            d.FontColor = System.Drawing.Color.DarkGreen;
            container.AddRichText(d);
            // This shifts the container from its own Left and Top by half the canvas size. On a
            // 400 by 300 canvas it moves by 200 and 150.
            container.Left = container.Left + Width/2;
            container.Top = container.Top + Height/2;
            container.InnerRotation = rotation;
        }

        /// <summary>
        /// The rotation argument is used only by TextContainer. Enum values with no case add
        /// nothing.
        /// </summary>
        public void AddRenderItem(RenderPresets preset, double rotation = 0)
        {
            switch (preset)
            {
                case RenderPresets.Rectangle:
                    AddRect();
                    break;
                case RenderPresets.Circle:
                    AddCircle();
                    break;
                case RenderPresets.RotatedContainer:
                    AddRotatingContainer();
                    break;
                case RenderPresets.TextContainer:
                    AddTextContainer(rotation);
                    break;
            }
        }

        public void ClearChildren()
        {
            // The background's Parent is set to null before ChildObjects is cleared, then set back
            // to the canvas afterwards.
            backgroundRect.Parent = null;
            this.ChildObjects.Clear();
            backgroundRect.Parent = this;
        }
    }
}
