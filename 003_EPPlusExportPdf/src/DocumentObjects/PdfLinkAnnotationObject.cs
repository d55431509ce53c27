using System.IO;
using EPPlus.Export.Pdf.Helpers;

namespace EPPlus.Export.Pdf.DocumentObjects
{
    /// <summary>
    /// A /Link annotation (page→page or page→URI link) with a clickable /Rect, no border and
    /// an /A action that is either /URI or /GoTo. An optional /Contents tooltip is written when set.
    /// </summary>
    internal class PdfLinkAnnotationObject : PdfObject
    {
        /// <summary>Rect lower-left X, in PDF user space (points, origin bottom-left).</summary>
        internal double LowerLeftX;
        /// <summary>Rect lower-left Y.</summary>
        internal double LowerLeftY;
        /// <summary>Rect upper-right X.</summary>
        internal double UpperRightX;
        /// <summary>Rect upper-right Y.</summary>
        internal double UpperRightY;
        /// <summary>External URI for the /A action. Null for a destination-only link.</summary>
        internal string Uri;
        /// <summary>The /Contents tooltip text. Null or empty to omit.</summary>
        internal string ToolTip;

        /// <summary>
        /// When true the action is /GoTo an internal page location rather than /URI.
        /// </summary>
        internal bool IsGoTo;

        /// <summary>Target page object number for a /GoTo link.</summary>
        internal int DestPageObj;
        /// <summary>Target X in PDF user space for a /GoTo link.</summary>
        internal double DestX;
        /// <summary>Target Y in PDF user space for a /GoTo link.</summary>
        internal double DestY;

        /// <summary>Constructor.</summary>
        public PdfLinkAnnotationObject(int objectNumber, double lowerLeftX, double lowerLeftY, double upperRightX, double upperRightY, string uri, string toolTip, int version = 0)
            : base(objectNumber, version)
        {
            LowerLeftX = lowerLeftX;
            LowerLeftY = lowerLeftY;
            UpperRightX = upperRightX;
            UpperRightY = upperRightY;
            Uri = uri;
            ToolTip = toolTip;
        }

        /// <summary>Creates a /GoTo (internal) link.</summary>
        public static PdfLinkAnnotationObject GoTo(int objectNumber, double lowerLeftX, double lowerLeftY, double upperRightX, double upperRightY, int destPageObj, double destX, double destY, string toolTip, int version = 0)
        {
            // Uri is passed as null here, and Body never reads it on this path because IsGoTo
            // selects the /GoTo branch.
            return new PdfLinkAnnotationObject(objectNumber, lowerLeftX, lowerLeftY, upperRightX, upperRightY, null, toolTip, version)
            {
                IsGoTo = true,
                DestPageObj = destPageObj,
                DestX = destX,
                DestY = destY
            };
        }

        private string Body()
        {
            // The destination is written as [page 0 R /XYZ x y null]; the final null leaves the
            // viewer's zoom unchanged, and the page must be an object number, not an index.
            string action = IsGoTo
                ? $"/A << /S /GoTo /D [ {PdfString.ToPdfStringF0(DestPageObj)} 0 R /XYZ {PdfString.ToPdfStringF4(DestX)} {PdfString.ToPdfStringF4(DestY)} null ] >>"
                : "/A << /S /URI /URI " + PdfString.ToPdfLiteral(Uri) + " >>";
            // Both null and empty tooltips drop the /Contents key entirely rather than writing an
            // empty string.
            string contents = string.IsNullOrEmpty(ToolTip)
                ? ""
                : "\n   /Contents " + PdfString.ToPdfTextString(ToolTip);
            // /Border [0 0 0] suppresses the default link frame; /F 4 is the Print flag, so the
            // annotation stays on the page when printed.
            return $"<< /Type /Annot /Subtype /Link\n" +
                   $"   /Rect [ {PdfString.ToPdfStringF4(LowerLeftX)} {PdfString.ToPdfStringF4(LowerLeftY)} {PdfString.ToPdfStringF4(UpperRightX)} {PdfString.ToPdfStringF4(UpperRightY)} ]\n" +
                   $"   /Border [ 0 0 0 ]\n" +
                   $"   /F 4" + contents + "\n" +
                   $"   {action} >>";
        }

        internal override string RenderDictionary()
        {
            return Body();
        }

        internal override void RenderDictionary(BinaryWriter bw)
        {
            // Both render overloads share Body(), so the string and binary outputs cannot drift
            // apart.
            WriteAscii(bw, Body());
        }
    }
}
