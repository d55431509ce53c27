using EPPlus.DrawingRenderer;
using EPPlus.DrawingRenderer.RenderItems;
using EPPlus.Graphics;
using EPPlus.Graphics.Primitives;
using EPPlus.Graphics.TransformPrimitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OfficeOpenXml.Drawing.Renderer.Chart.ChartTypeDrawers
{
    internal class PieSliceSimple : PieSliceTransform
    {
        PathRenderItem _slicePath;
        List<RenderItem> DebugItems;
        PathRenderItem _debugBoundsPath;
        RectRenderItem _debugCircleCenter;
        BoundingBox ExtremePoints = new BoundingBox();
        /// <summary>
        /// Base class and parent circle supply the geometry; this class adds the bounding box and
        /// the drawing path.
        /// </summary>
        internal PieSliceSimple(PieSliceBase sliceBase, TransformCircle parent = null) : base(sliceBase, parent)
        {
            // Runs after the base constructor, so Circle, Degrees and the start and end points are
            // already set when the bounds are computed.
            CalculateWidthHeight(sliceBase.StartDegrees);
        }

        /// <summary>
        /// Builds the slice path as start at centre, line to start point, arc to end point, then
        /// close. The marker shapes go into their own group under the same parent.
        /// </summary>
        internal void ImportPathData(BoundingBox pathParent, int position)
        {
            GroupRenderItem sliceGroup = new GroupRenderItem(pathParent);
            sliceGroup.Style.FillColor = "Purple";
            _slicePath = new PathRenderItem(sliceGroup);

            _slicePath.Style.BorderWidth = 5;
            
            var startPointCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Start, [Circle.Left, Circle.Top]);
            var moveToStart = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.LineTo, [StartPoint.Left, StartPoint.Top]);

            // The arc flags follow the SVG convention: the large-arc flag is set only for sweeps
            // over 180, and the sweep flag is always 1.
            var largeArc = Degrees > 180 ? 1 : 0;
            // Rotation is 0 because both radii are equal.
            var arcCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.ArcTo, [Circle.Radius, Circle.Radius, 0, largeArc, 1, EndPoint.Left, EndPoint.Top]);

            var lineToEnd = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.End, [EndPoint.Left, EndPoint.Top]);

            _slicePath.Commands.Add(startPointCommand);
            _slicePath.Commands.Add(moveToStart);
            _slicePath.Commands.Add(arcCommand);

            GroupRenderItem debugGroup = new GroupRenderItem(pathParent);
            debugGroup.Style.FillColor = "darkRed";

            AddDebugLines(startPointCommand, debugGroup);

            _slicePath.Commands.Add(lineToEnd);
        }

        private bool ExistWithinRange(double target, double min, double max)
        {
            // Both bounds are exclusive, so a slice that starts or ends exactly on 90, 180, 270 or
            // 0 uses its start and end points instead of the full radius on that side. A range
            // whose max is below its min wraps past 360.
            if (min > max)
            {
                return min < target || target < max;
            }
            if (min < target && target < max)
            {
                return true;
            }

            return false;
        }

        private void CalculateWidthHeight(double prevSliceDegrees)
        {
            // Angles are shifted into range, e.g. start 300 plus 90 gives 30, so the slice wraps.
            var endDegrees = prevSliceDegrees + Degrees;

            if (endDegrees < 0)
            {
                endDegrees = 360 + endDegrees;
            }
            else if (endDegrees > 360)
            {
                endDegrees -= 360;
            }

            var startdegress = prevSliceDegrees;

            if (startdegress < 0)
            {
                startdegress = 360 + startdegress;
            }

            double extremeRight;

            // If the slice sweeps across 90 degrees, the arc reaches the full radius on this side,
            // so the box edge is the centre plus the radius rather than an edge point.
            if (ExistWithinRange(90, startdegress, endDegrees))
            {
                extremeRight = Circle.Top + Circle.Radius;
            }
            else
            {
                extremeRight = Math.Max(StartPoint.Top, EndPoint.Top);
            }

            // Every slice includes the circle centre, so each extreme is widened to contain it.
            extremeRight = Math.Max(extremeRight, Circle.Top);

            double extremeBottom;

            if (ExistWithinRange(180, startdegress, endDegrees))
            {
                extremeBottom = Circle.Left - Circle.Radius;
            }
            else
            {
                extremeBottom = Math.Min(StartPoint.Left, EndPoint.Left);
            }

            extremeBottom = Math.Min(extremeBottom, Circle.Left);

            double extremeLeft;

            if (ExistWithinRange(270, startdegress, endDegrees))
            {
                extremeLeft = Circle.Top - Circle.Radius;
            }
            else
            {
                extremeLeft = Math.Min(StartPoint.Top, EndPoint.Top);
            }

            extremeLeft = Math.Min(extremeLeft, Circle.Top);

            double extremeTop;

            // A normalised start angle can end up larger than the end angle, e.g. start -30
            // becomes 330 with end 60; that wrap is treated like crossing 0.
            if (endDegrees < startdegress ||
               ExistWithinRange(0, startdegress, endDegrees))
            {
                extremeTop = Circle.Left + Circle.Radius;
            }
            else
            {
                extremeTop = Math.Max(StartPoint.Left, EndPoint.Left);
            }

            extremeTop = Math.Max(Circle.Left, extremeTop);

            // Width and height come from the opposite extremes, e.g. bottom 40 and top 100 give a
            // width of 60.
            ExtremePoints = new BoundingBox(extremeBottom, extremeLeft, extremeTop - extremeBottom, extremeRight - extremeLeft);
        }

        internal Coordinate GetStartPointPositionLocal()
        {
            return new Coordinate(StartPoint.Left, StartPoint.Top);
        }

        internal Coordinate GetMidPointLocal()
        {
            return new Coordinate(MidPoint.Left, MidPoint.Top);
        }

        internal Coordinate GetEndPointLocal()
        {
            return new Coordinate(EndPoint.LocalPosition.X, EndPoint.LocalPosition.Y);
        }

        /// <summary>
        /// Draws the computed bounding box as a red rectangle outline, plus 5x5 markers for the
        /// centre and the start, mid and end points. Each call replaces DebugItems.
        /// </summary>
        private void AddDebugLines(EPPlusImageRenderer.PathCommand moveCenter, BoundingBox bounds)
        {
            DebugItems = new List<RenderItem>();

            // Sized from LargestInscribedRectangle and placed on the parent of the bounds.
            var LargestInscribedUnitRectangle = new RectRenderItem(bounds.Parent);
            LargestInscribedUnitRectangle.Width = LargestInscribedRectangle.Width;
            LargestInscribedUnitRectangle.Height = LargestInscribedRectangle.Height;

            LargestInscribedUnitRectangle.Style.FillColor = "blue";
            LargestInscribedUnitRectangle.Style.FillOpacity = 0.2;

            _debugBoundsPath = new PathRenderItem(bounds);
            _debugBoundsPath = new PathRenderItem(bounds);
            _debugBoundsPath.Style.BorderColor = "red";
            _debugBoundsPath.Style.FillColor = "transparent";
            _debugBoundsPath.Style.BorderWidth = 3;

            var startPotintCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Start, [ExtremePoints.Left, ExtremePoints.Top]);

            _debugBoundsPath.Commands.Add(startPotintCommand);

            var topRightCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.LineTo, [ExtremePoints.Right, ExtremePoints.Top]);

            var lowerRightCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.LineTo, [ExtremePoints.Right, ExtremePoints.Bottom]);

            var lowerLeftCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.LineTo, [ExtremePoints.Left, ExtremePoints.Bottom]);

            var lineToEnd = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.End, [ExtremePoints.Left, ExtremePoints.Top]);

            _debugBoundsPath.Commands.Add(topRightCommand);
            _debugBoundsPath.Commands.Add(lowerRightCommand);
            _debugBoundsPath.Commands.Add(lowerLeftCommand);
            _debugBoundsPath.Commands.Add(lineToEnd);

            DebugItems.Add(_debugBoundsPath);

            _debugCircleCenter = GenerateDebugPoint(bounds, new Coordinate(Circle.Left, Circle.Top), "green");

            DebugItems.Add(_debugCircleCenter);

            var startPointCircle = GenerateDebugPoint(bounds, GetStartPointPositionLocal(), "yellow");
            var midPointCircle = GenerateDebugPoint(bounds, GetMidPointLocal(), "yellow");
            var endPointCircle = GenerateDebugPoint(bounds, GetEndPointLocal(), "yellow");

            DebugItems.Add(startPointCircle);
            DebugItems.Add(midPointCircle);
            DebugItems.Add(endPointCircle);
        }

        private RectRenderItem GenerateDebugPoint(BoundingBox parent, Coordinate point, string fillColor)
        {
            // Offsets are half the size, so the 5x5 square is centred on the point, e.g. point
            // (10, 10) gives a square from 7.5 to 12.5.
            double xOffset = -2.5;
            double yOffset = -2.5;
            double height = 5;
            double width = 5;

            var circleRender = new RectRenderItem(parent)
            {
                Left = xOffset + point.X,
                Top = yOffset + point.Y,
                Width = width,
                Height = height,
                Style =
            {
                FillColor = fillColor
            }
            };

            return circleRender;
        }
    }
}
