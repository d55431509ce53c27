/*
 * Lays out a text body inside a nested tree of render groups, with four margins and an inner
 * rotation, and keeps a background rectangle sized to the rotated bounds of text plus margins. The
 * container holds an inner group, which holds the background rectangle and a rotation group; the
 * rotation group holds the margin group, which holds the text body and a fill rectangle covering
 * text plus all margins. Every setter that moves, resizes or rotates anything calls
 * CalculateMargin, which rebuilds the sizes and the background box from the current text size. The
 * align methods then shift the inner group vertically so a chosen edge lands on the container's Y.
 */
using EPPlus.Fonts.OpenType;
using EPPlus.Fonts.OpenType.Integration.DataHolders;
using EPPlus.Graphics;
using EPPlus.Graphics.Geometry;
using EPPlus.DrawingRenderer.RenderItems.SvgItem;
using OfficeOpenXml.Interfaces.Fonts;
using System;
using System.ComponentModel;

namespace EPPlus.DrawingRenderer.RenderItems.Textbox
{
    /// <summary>
    /// Several setters dereference TextBody through CalculateMargin, so TextBody must be set before
    /// they are used; only the constructor without a context or rotation creates one.
    /// </summary>
    public class TextContainer : GroupRenderItem, INotifyPropertyChanged
    {
        private RenderContext _renderContext;
        protected RenderTextBody _textBody;

        /// <summary>
        /// Nesting is this, then _innerGroup, then _rotationGroup, then _marginGroup. Shifting
        /// _innerGroup moves everything, and rotating _rotationGroup turns the margin group and
        /// text together.
        /// </summary>
        protected GroupRenderItem _marginGroup;
        protected GroupRenderItem _innerGroup;
        protected GroupRenderItem _rotationGroup;
        /// <summary>
        /// Fill rectangle spanning text plus all four margins, placed inside the margin group; its
        /// size is what GetActualWidth and GetActualHeight report.
        /// </summary>
        private RectRenderItem marginGroupFill;
        private RectRenderItem bgFillRect;

        private double _rightMargin;
        private double _bottomMargin;
        private RotationAnchor _rotationAnchor = RotationAnchor.TopLeft;

        private double TopPositionLock = double.NaN;

        /// <summary>
        /// Small 2.5-unit marker squares parented to the container and moved by CalculateMargin and
        /// SetRotation; their fill opacity is set to zero.
        /// </summary>
        private RectRenderItem ptOnCircle = new RectRenderItem();
        private RectRenderItem rotPointDot = new RectRenderItem();


        public TextContainer(BoundingBox parent, RenderContext context) : base(parent)
        {
            _renderContext = context;
            init();
        }

        public TextContainer(EPPlus.Graphics.BoundingBox parent) : base(parent)
        {
            // init must run first because it creates the default render context that the text body
            // receives here.
            init();
            TextBody = new SvgTextBodyRenderItem(_renderContext, _marginGroup, true);
            // The text body is limited to the parent's size, X for width and Y for height.
            TextBody.MaxWidth = Parent.Size.X;
            TextBody.MaxHeight = Parent.Size.Y;
        }

        public TextContainer(BoundingBox parent, double rotation) : base(parent, rotation)
        {
            init();
        }

        public TextContainer(BoundingBox parent, double rotation, Transform rotationPoint = null) : base(parent, rotation, rotationPoint)
        {
            init();
        }

        

        //Items for measuring and rendering

        //The size of the contained textbody
        public virtual RenderTextBody TextBody
        { 
            get { return _textBody; }
            // The cast throws InvalidCastException for any RenderTextBody that is not an
            // SvgTextBodyRenderItem.
            set { _textBody = (SvgTextBodyRenderItem)value; }
        }

        public new Transform Parent {
            get { return base.Parent; }
            set {
                // Recalculation runs only when the container already had a parent, so a first
                // assignment from null skips it.
                var calcMargin = base.Parent != null;
                base.Parent = value;
                if (calcMargin)
                {
                    CalculateMargin();
                }
            }
        }

        public override double Left
        {
            get
            {
                return base.Left;
            }

            set
            {
                base.Left = value;
                CalculateMargin();
            }
        }

        public override double Top
        {
            get
            {
                return base.Top;
            }

            set
            {
                base.Top = value;
                CalculateMargin();
            }
        }


        //can be negative
        public  virtual double LeftMargin
        {
            // The left margin is stored as the margin group's Left offset, so a negative value
            // pulls the text left of the rotation group's origin.
            get { return _marginGroup.Left; }
            set
            { 
                _marginGroup.Left = value;
                CalculateMargin();
            }
        }

        public double TopMargin 
        {
            get { return _marginGroup.Top; }
            set 
            { 
                _marginGroup.Top = value;
                CalculateMargin();
            }
        }
        public double RightMargin
        { 
            // Right and bottom margins have no offset of their own; CalculateMargin adds them to
            // the margin group's size.
            get { return _rightMargin; }
            set { _rightMargin = value;
                CalculateMargin();
            }
        }
        public double BottomMargin
        {
            get { return _bottomMargin; }
            set { _bottomMargin = value;
                CalculateMargin();
            }
        }

        public virtual double InnerRotation
        {
            // Rotation is held by the rotation group, not the container, so the background and the
            // container's own position stay unrotated.
            get{ return _rotationGroup.LocalRotation; }
            set{ _rotationGroup.LocalRotation = value;
                CalculateMargin();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        void init()
        {
            Name = "TextContainer";

            //Build item structure
            _innerGroup = new GroupRenderItem(this);
            _innerGroup.Name = "innerGroup/Position adjust";
            bgFillRect = new RectRenderItem(_innerGroup);
            bgFillRect.Style.FillColor = "GoldenRod";
            bgFillRect.Style.FillOpacity = 0.2;

            _rotationGroup = new GroupRenderItem(_innerGroup);
            _rotationGroup.Name = "Rotation";

            _marginGroup = new GroupRenderItem(_rotationGroup);
            _marginGroup.Name = "MarginGroup";

            marginGroupFill = new RectRenderItem(_marginGroup);
            marginGroupFill.Style.FillColor = "blue";
            marginGroupFill.Style.FillOpacity = 0;
            marginGroupFill.Name = "MarginGroupFill";

            ptOnCircle.Width = 2.5;
            ptOnCircle.Height = 2.5;
            ptOnCircle.Style.FillColor = "green";
            ptOnCircle.Style.FillOpacity = 0;
            ptOnCircle.Parent = this;

            rotPointDot.Width = 2.5;
            rotPointDot.Height = 2.5;
            rotPointDot.Style.FillColor = "red";
            rotPointDot.Style.FillOpacity = 0;
            rotPointDot.Parent = this;
            rotPointDot.Position = _marginGroup.Position;
            rotPointDot.Left -= LeftMargin;
            rotPointDot.Top -= TopMargin;

            rotPointDot.Left -= rotPointDot.Width / 2;
            rotPointDot.Top -= rotPointDot.Height / 2;

            ptOnCircle.Position = new Vector2(rotPointDot.Position.X, rotPointDot.Position.Y);
      
            if (_renderContext == null)
            { 
                // Without a supplied context, a font engine that searches system font directories
                // is created once, and the context's factory returns that same engine.
                var engine = new EPPlus.Fonts.OpenType.OpenTypeFontEngine(x =>
                {
                    x.SearchSystemDirectories = true;
                });

                _renderContext = new RenderContext(() => engine);
            }
        }

        private void SetTxtBodyMaxSize(double height, double width)
        { 
            // Height comes first in the parameter order, unlike the usual width, height pairing.
            TextBody.MaxHeight = height;
            TextBody.MaxWidth = width;
        }

        //Returns rendered size with regards to rotations for width and height
        //Consider this as the actual absolute width/height
        public double GetActualHeight()
        {
            // The value is the fill's local height, the text height plus top and bottom margins as
            // of the last CalculateMargin.
            return marginGroupFill.Height;
        }

        public double GetActualWidth()
        {
            return marginGroupFill.Width;
        }

        protected void CalculateMargin() 
        {
            // Example: text 100 by 20 with margins left 5, top 3, right 7, bottom 2 gives a margin
            // group of 107 by 22 and a fill of 112 by 25 placed at (-5, -3), so the fill starts at
            // the rotation group's origin.
            ptOnCircle.Position = _rotationGroup.Position;

            _marginGroup.Width = TextBody.Width + RightMargin;
            _marginGroup.Height = TextBody.Height + BottomMargin;

            marginGroupFill.Width = _marginGroup.Width + LeftMargin;
            marginGroupFill.Height = _marginGroup.Height + TopMargin;


            // Width and Height here are this class's overrides, which measure the rotated global
            // bounds; they seed the background before it is grown below.
            bgFillRect.Width = Width;
            bgFillRect.Height = Height;

            marginGroupFill.Parent = _marginGroup;
            marginGroupFill.Left = -_marginGroup.Left;
            marginGroupFill.Top = -_marginGroup.Top;

            if (_rotationAnchor == RotationAnchor.TopLeft)
            {
                rotPointDot.Position = _marginGroup.Position;
                rotPointDot.Left -= rotPointDot.Width / 2;
                rotPointDot.Top -= rotPointDot.Height / 2;

                var grbox = marginGroupFill.GetGlobalBoundingbox();
                // The box is in the canvas's coordinates; the background sits in the inner group's.
                var origin = _innerGroup.GetGlobalBoundingbox();

                bgFillRect.Left = 0;
                bgFillRect.Top = 0;
                // Subtracting the inner group's global corner converts the fill's global corner
                // into the inner group's coordinates, where the background lives.
                bgFillRect.Position = new Vector2(grbox.Left - origin.Left, grbox.Top - origin.Top);

                // Each side only grows, so the background is the larger of the measured container
                // size and the fill's rotated box.
                if (grbox.Width > bgFillRect.Width) { bgFillRect.Width = grbox.Width; }
                if (grbox.Height > bgFillRect.Height) { bgFillRect.Height = grbox.Height; }
            } 
            else if (_rotationAnchor == RotationAnchor.Middle)
            { 
                marginGroupFill.SetRotationPointToCenterOfGroup(Double.NaN);
                // The center is saved in the fill's local coordinates before the fill is moved,
                // and becomes the rotation group's pivot at the end.
                var pos = new Vector2(marginGroupFill.RotationPoint.Left, marginGroupFill.RotationPoint.Top);

                var centerPivot = new TranformPoint(marginGroupFill.RotationPoint.Left + marginGroupFill.Position.X, marginGroupFill.RotationPoint.Top + marginGroupFill.Position.Y);

                rotPointDot.Position = centerPivot.Position;

                // The fill is temporarily hung centered on a pivot rotated like the rotation
                // group, so its global box gives the rotated extent about the center.
                centerPivot.LocalRotation = _rotationGroup.LocalRotation;
                marginGroupFill.Parent = centerPivot;
                marginGroupFill.Left = -marginGroupFill.Width / 2;
                marginGroupFill.Top = -marginGroupFill.Height / 2;
                marginGroupFill.RotationPoint = null;

                var grbox = marginGroupFill.GetGlobalBoundingbox();
                bgFillRect.Position = new Vector2(grbox.Left, grbox.Top);
                if (grbox.Width > bgFillRect.Width) { bgFillRect.Width = grbox.Width; }
                if (grbox.Height > bgFillRect.Height) { bgFillRect.Height = grbox.Height; }

                // The temporary pivot is undone: rotation back to zero and the fill returned to
                // its usual parent and offset.
                centerPivot.LocalRotation = 0;
                marginGroupFill.Parent = _marginGroup;
                marginGroupFill.Left = -_marginGroup.Left;
                marginGroupFill.Top = -_marginGroup.Top;

                _rotationGroup.RotationPoint = new TranformPoint(pos.X, pos.Y);
            }
        }

        //Overriding the Widt/Height method to also take negative margins and rotation into account
        public override double Width
        {
            get
            {
                // The margin group is widened by LeftMargin and shifted left by it, so the
                // measured box starts at the rotation origin; afterwards both values are restored.
                // Example: LeftMargin 5 and width 107 measure a 112-wide group at Left 0, then
                // return to 107 at Left 5.
                var margin = LeftMargin;
                _marginGroup.Width += margin;
                _marginGroup.Left -= margin;
                var temp = _marginGroup.GetGlobalBoundingbox().Width;
                _marginGroup.Width -= margin;
                _marginGroup.Left = margin;
                return temp;
            }
        }

        public override double Height
        {
            get
            {
                // Same temporary widening as Width, applied to TopMargin and the vertical axis.
                var margin = TopMargin;
                _marginGroup.Height += margin;
                _marginGroup.Top -= margin;
                var temp = _marginGroup.GetGlobalBoundingbox().Height;
                _marginGroup.Top = margin;
                _marginGroup.Height -= margin;
                return temp;
            }
        }

        

        

        public void AddText(string text)
        {
            // The paragraphs are recalculated before the margins because CalculateMargin reads the
            // text body's new width and height.
            TextBody.AddParagraph(text);
            TextBody.RecalculateParagraphs(true);
            CalculateMargin();
        }

        public void AddRichText(IRichTextFormatSimple rt)
        {
            TextBody.AddParagraph(rt);
            TextBody.RecalculateParagraphs(true);
            CalculateMargin();
        }

        

        public void SetRotation(RotationAnchor anchor)
        {
            switch (anchor)
            {
                // Top-left clears both rotation points, so rotation falls back to each group's
                // default origin.
                case RotationAnchor.TopLeft: 
                    _rotationAnchor = anchor;
                    _marginGroup.RotationPoint = null;
                    _rotationGroup.RotationPoint = null;
                    rotPointDot.Position = _marginGroup.Position;
                    break;
                case RotationAnchor.Middle:
                    _rotationAnchor = anchor;
                    // Middle pivots the margin group on its center; CalculateMargin then also sets
                    // the rotation group's pivot to the fill's center.
                    _marginGroup.SetRotationPointToCenterOfGroup(double.NaN);
                    rotPointDot.Position = _marginGroup.RotationPoint.Position;
                    break;
            }

            // Runs for every anchor; a value not matched by the switch leaves the anchor unchanged
            // and only recalculates.
            CalculateMargin();
        }

        public void AlignTopWithYPos()
        {
            // This works from the background bounds, which include rotation, and shifts innerGroup
            // by the signed gap, so the top of the background lands on this container's Y.
            var bounds = bgFillRect.GetGlobalBoundingbox();

            // Target Plane Position
            var targetPlane = this.Position.Y;

            
            // Both branches add targetPlane minus bounds.Top. Example: target 50 and top 42 move
            // the inner group down 8, while top 60 moves it up 10.
            if (targetPlane > bounds.Top)
            {
                var diff = targetPlane - bounds.Top;
                _innerGroup.Position = new Vector2(_innerGroup.Position.X, _innerGroup.Position.Y + diff);
            }
            else
            {
                var diff = bounds.Top - targetPlane;
                _innerGroup.Position = new Vector2(_innerGroup.Position.X, _innerGroup.Position.Y - diff);
            }
        }

        public void AlignBottomWithYPos()
        {
            // Uses the fill's rotated box rather than the background, so the bottom of text plus
            // margins lands on the container's Y.
            var bounds = marginGroupFill.GetGlobalBoundingbox();

            //Target Plane Position
            var targetPlane = this.Position.Y;

            // Example: target 50 and bottom 70 move the inner group up 20, while bottom 45 moves
            // it down 5.
            if (targetPlane > bounds.Bottom)
            {
                var diff = targetPlane - bounds.Bottom;
                _innerGroup.Position = new Vector2(_innerGroup.Position.X, _innerGroup.Position.Y + diff);
            }
            else
            {
                var diff = bounds.Bottom - targetPlane;
                _innerGroup.Position = new Vector2(_innerGroup.Position.X, _innerGroup.Position.Y - diff);
            }
            
        }


        public RenderItemStyle GetStyleBg()
        {
            // Returns the background rectangle's live style object, so changes to it alter the
            // rendered background.
            return bgFillRect.Style;
        }
    }
}
