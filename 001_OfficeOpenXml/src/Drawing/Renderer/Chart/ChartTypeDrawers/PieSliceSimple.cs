/*
 * Builds a pie slice's outline as a render path and works out the axis-aligned box that encloses
 * it. The constructor computes that box once from the slice's start angle and its span, using the
 * inherited Circle, StartPoint, EndPoint and Degrees. ImportPathData then writes the outline as
 * move-to-centre, line-to-start, an arc to the end point and an end command. Before appending the
 * end command, it fills a separate group with debug shapes: the box outline plus small markers on
 * the centre, start, mid and end points.
 */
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
        /// <summary>
        /// Box around the whole slice, centre included, in the same coordinates as Circle; the
        /// constructor replaces it and the debug outline reads it.
        /// </summary>
        BoundingBox ExtremePoints = new BoundingBox();
        internal PieSliceSimple(PieSliceBase sliceBase, TransformCircle parent = null) : base(sliceBase, parent)
        {
            // C# runs the base constructor first, so the box is computed from whatever geometry
            // the base has already set.
            CalculateWidthHeight(sliceBase.StartDegrees);
        }

        internal void ImportPathData(BoundingBox pathParent, int position)
        {
            // The slice path is a child of this group, so it sits under the group's purple fill.
            GroupRenderItem sliceGroup = new GroupRenderItem(pathParent);
            sliceGroup.Style.FillColor = "Purple";
            _slicePath = new PathRenderItem(sliceGroup);

            _slicePath.Style.BorderWidth = 5;
            
            var moveToCenter = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Move, [Circle.Left, Circle.Top]);
            var lineToStart = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Line, [StartPoint.Left, StartPoint.Top]);

            // Set to 1 when the slice covers more than half the circle, so the arc takes the long
            // way round; 240 degrees gives 1, 120 gives 0, and exactly 180 gives 0.
            var largeArc = Degrees > 180 ? 1 : 0;
            // The arc uses both radii, a rotation of 0, the large-arc flag, a sweep flag of 1 and
            // the end point, so it runs from the start point to the end point.
            var arcCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Arc, [Circle.Radius, Circle.Radius, 0, largeArc, 1, EndPoint.Left, EndPoint.Top]);

            var lineToEnd = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.End, [EndPoint.Left, EndPoint.Top]);

            _slicePath.Commands.Add(moveToCenter);
            _slicePath.Commands.Add(lineToStart);
            _slicePath.Commands.Add(arcCommand);

            // The debug group is a sibling of the slice group under the same parent, so the debug
            // shapes do not sit inside the slice's group.
            GroupRenderItem debugGroup = new GroupRenderItem(pathParent);
            debugGroup.Style.FillColor = "darkRed";

            AddDebugLines(moveToCenter, debugGroup);

            _slicePath.Commands.Add(lineToEnd);
        }

        private bool ExistWithinRange(double target, double min, double max)
        {
            // Both bounds are exclusive, so a slice that starts or ends exactly on 90, 180, 270 or
            // 0 uses its start and end points instead of the full radius on that side. A range
            // whose max is below its min wraps past 360.
            if (min > max)
            {
                // Example of a wrapped range: min 300, max 30, target 0 gives 300 < 0 false but 0
                // < 30 true, so it returns true.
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

            // Only one shift is applied: start -30 plus 20 gives -10, which becomes 350. An end of
            // exactly 360 is left as 360.
            if (endDegrees < 0)
            {
                endDegrees = 360 + endDegrees;
            }
            else if (endDegrees > 360)
            {
                endDegrees -= 360;
            }

            var startDegrees = prevSliceDegrees;

            // The start is only lifted when it is negative; a start above 360 is left as is.
            if (startDegrees < 0)
            {
                startDegrees = 360 + startDegrees;
            }

            double extremeBottom;

            // Ninety degrees points down, since the bottom is the centre's Top plus the radius. A
            // slice from 45 to 135 contains 90, so its bottom is the circle's lowest point.
            if (ExistWithinRange(90, startDegrees, endDegrees))
            {
                extremeBottom = Circle.Top + Circle.Radius;
            }
            else
            {
                extremeBottom = Math.Max(StartPoint.Top, EndPoint.Top);
            }

            // The path starts at the centre, so the box must always reach the centre, even for a
            // thin slice lying wholly above it.
            extremeBottom = Math.Max(extremeBottom, Circle.Top);

            double extremeLeft;

            // The same test at 180 degrees finds the leftmost point. Otherwise the nearer of the
            // start and end points is used, and after that the centre.
            if (ExistWithinRange(180, startDegrees, endDegrees))
            {
                extremeLeft = Circle.Left - Circle.Radius;
            }
            else
            {
                extremeLeft = Math.Min(StartPoint.Left, EndPoint.Left);
            }

            extremeLeft = Math.Min(extremeLeft, Circle.Left);

            double extremeTop;

            // Two hundred seventy degrees points up, so the top is the centre's Top minus the
            // radius.
            if (ExistWithinRange(270, startDegrees, endDegrees))
            {
                extremeTop = Circle.Top - Circle.Radius;
            }
            else
            {
                extremeTop = Math.Min(StartPoint.Top, EndPoint.Top);
            }

            extremeTop = Math.Min(extremeTop, Circle.Top);

            double extremeRight;

            // A normalised start angle can end up larger than the end angle, e.g. start -30
            // becomes 330 with end 60; that wrap is treated like crossing 0.
            if (endDegrees < startDegrees ||
               ExistWithinRange(0, startDegrees, endDegrees))
            {
                extremeRight = Circle.Left + Circle.Radius;
            }
            else
            {
                extremeRight = Math.Max(StartPoint.Left, EndPoint.Left);
            }

            extremeRight = Math.Max(Circle.Left, extremeRight);

            // Width and height come from the opposite extremes, e.g. left 40 and right 100 give a
            // width of 60.
            ExtremePoints = new BoundingBox(extremeLeft, extremeTop, extremeRight - extremeLeft, extremeBottom - extremeTop);
        }

        /// <summary>
        /// These getters return the slice's points as coordinates for the debug markers. Start and
        /// mid read Left and Top, while the end point reads LocalPosition.
        /// </summary>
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
        /// Starts DebugItems afresh on each call. The inscribed-rectangle shape is given only a
        /// width and a height, with no position, and a semi-transparent blue fill.
        /// </summary>
        private void AddDebugLines(EPPlusImageRenderer.PathCommand moveCenter, BoundingBox bounds)
        {
            DebugItems = new List<RenderItem>();

            var largestInscribedUnitRectangle = new RectRenderItem(bounds.Parent);
            largestInscribedUnitRectangle.Width = LargestInscribedRectangle.Width;
            largestInscribedUnitRectangle.Height = LargestInscribedRectangle.Height;

            largestInscribedUnitRectangle.Style.FillColor = "blue";
            largestInscribedUnitRectangle.Style.FillOpacity = 0.2;

            _debugBoundsPath = new PathRenderItem(bounds);
            _debugBoundsPath = new PathRenderItem(bounds);
            _debugBoundsPath.Style.BorderColor = "red";
            _debugBoundsPath.Style.FillColor = "transparent";
            _debugBoundsPath.Style.BorderWidth = 3;

            // The box outline runs from the top-left corner to the top-right, lower-right and
            // lower-left corners. The end command then brings it back to the top-left.
            var topLeftCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Move, [ExtremePoints.Left, ExtremePoints.Top]);

            _debugBoundsPath.Commands.Add(topLeftCommand);

            var topRightCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Line, [ExtremePoints.Right, ExtremePoints.Top]);

            var lowerRightCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Line, [ExtremePoints.Right, ExtremePoints.Bottom]);

            var lowerLeftCommand = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.Line, [ExtremePoints.Left, ExtremePoints.Bottom]);

            var lineToEnd = new EPPlusImageRenderer.PathCommand(EPPlusImageRenderer.RenderItems.PathCommandType.End, [ExtremePoints.Left, ExtremePoints.Top]);

            _debugBoundsPath.Commands.Add(topRightCommand);
            _debugBoundsPath.Commands.Add(lowerRightCommand);
            _debugBoundsPath.Commands.Add(lowerLeftCommand);
            _debugBoundsPath.Commands.Add(lineToEnd);

            DebugItems.Add(_debugBoundsPath);

            // The circle centre is marked in green, to tell it apart from the yellow start, mid
            // and end markers.
            _debugCircleCenter = GenerateDebugPoint(bounds, new Coordinate(Circle.Left, Circle.Top), "green");

            DebugItems.Add(_debugCircleCenter);

            var startPointCircle = GenerateDebugPoint(bounds, GetStartPointPositionLocal(), "yellow");
            var midPointCircle = GenerateDebugPoint(bounds, GetMidPointLocal(), "yellow");
            var endPointCircle = GenerateDebugPoint(bounds, GetEndPointLocal(), "yellow");

            DebugItems.Add(startPointCircle);
            DebugItems.Add(midPointCircle);
            DebugItems.Add(endPointCircle);
        }

        /// <summary>
        /// Draws a 5 by 5 square centred on the point by shifting it half a side each way. A point
        /// at (100, 40) gives Left 97.5 and Top 37.5.
        /// </summary>
        private RectRenderItem GenerateDebugPoint(BoundingBox parent, Coordinate point, string fillColor)
        {
            double xOffset = -2.5;
            double yOffset = -2.5;
            double height = 5;
            double width = 5;

            var debugPoint = new RectRenderItem(parent)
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

            return debugPoint;
        }
    }
}
