using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EPPlus.Export.Pdf.Helpers;

namespace EPPlus.Export.Pdf.DocumentObjects
{
    /// <summary>
    /// The catalog /Names dictionary with /Dests name entries for internal link targets
    /// (name → page /XYZ view), written in ordinal name order.
    /// </summary>
    internal class PdfNamedDestinations : PdfObject
    {
        /// <summary>
        /// Entries may be added in any order, since Body sorts them. Duplicate names are written as
        /// they stand, with no merging.
        /// </summary>
        internal List<ValueTuple<string, int, double, double>> Dests = new List<ValueTuple<string, int, double, double>>();
        // entries: (name, pageObjNum, destX, destY)

        public PdfNamedDestinations(int objectNumber, int version = 0) : base(objectNumber, version) { }

        private string Body()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<< /Dests << /Names [ ");
            // A /Names array must be sorted by name. Ordinal comparison orders by UTF-16 code
            // unit, so "B" precedes "a", which keeps the order culture-independent.
            foreach (var d in System.Linq.Enumerable.OrderBy(Dests, d => d.Item1, System.StringComparer.Ordinal))
            {
                sb.Append(PdfString.ToPdfLiteral(d.Item1));
                sb.Append(" [ ");
                sb.Append(PdfString.ToPdfStringF0(d.Item2));
                sb.Append(" 0 R /XYZ ");
                sb.Append(PdfString.ToPdfStringF4(d.Item3));
                sb.Append(' ');
                sb.Append(PdfString.ToPdfStringF4(d.Item4));
                // Each destination follows the same /XYZ form as link annotations, so a named
                // target and a direct /GoTo land on the same view.
                sb.Append(" null ] ");
            }
            // With no entries this still writes a valid, empty /Names array.
            sb.Append("] >> >>");
            return sb.ToString();
        }

        internal override string RenderDictionary()
        {
            return Body();
        }

        internal override void RenderDictionary(BinaryWriter bw)
        {
            WriteAscii(bw, Body());
        }
    }

    /// <summary>
    /// A single /Outlines item (bookmark entry).
    /// Each item has /Title, /Parent, optional /Prev, /Next, /First, /Last and /Count, and /Dest (page /XYZ).
    /// </summary>
    internal class PdfOutlineItem : PdfObject
    {
        internal string Title;
        internal int Parent;    // parent object number
        /// <summary>
        /// Prev, Next, First and Last use 0 as "absent" because object numbers start at 1; a value
        /// of 0 or below omits the key.
        /// </summary>
        internal int Prev;      // 0 = none
        internal int Next;      // 0 = none
        internal int First;     // first child, 0 = none
        internal int Last;      // last child, 0 = none
        /// <summary>
        /// Count is signed and written whenever it is nonzero, so a negative value (a collapsed
        /// item) is written too.
        /// </summary>
        internal int Count;     // descendant count, 0 = omitted
        internal int DestPageObj; // target page for the /XYZ jump
        internal double DestX;
        internal double DestY;

        public PdfOutlineItem(int objectNumber, int version = 0) : base(objectNumber, version) { }

        private string Body()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<< /Title ").Append(PdfString.ToPdfTextString(Title));
            // /Parent is always written, so it must point at the /Outlines object or at another
            // item; no check is made here.
            sb.Append(" /Parent ").Append(PdfString.ToPdfStringF0(Parent)).Append(" 0 R");
            if (Prev > 0) { sb.Append(" /Prev ").Append(PdfString.ToPdfStringF0(Prev)).Append(" 0 R"); }
            if (Next > 0) { sb.Append(" /Next ").Append(PdfString.ToPdfStringF0(Next)).Append(" 0 R"); }
            if (First > 0) { sb.Append(" /First ").Append(PdfString.ToPdfStringF0(First)).Append(" 0 R"); }
            if (Last > 0) { sb.Append(" /Last ").Append(PdfString.ToPdfStringF0(Last)).Append(" 0 R"); }
            if (Count != 0) { sb.Append(" /Count ").Append(PdfString.ToPdfStringF0(Count)); }
            // Every item carries a /Dest. There is no /A action path, so an item cannot open a
            // URI.
            sb.Append(" /Dest [ ").Append(PdfString.ToPdfStringF0(DestPageObj)).Append(" 0 R /XYZ ").Append(PdfString.ToPdfStringF4(DestX)).Append(' ').Append(PdfString.ToPdfStringF4(DestY)).Append(" null ]");
            sb.Append(" >>");
            return sb.ToString();
        }

        internal override string RenderDictionary()
        {
            return Body();
        }

        internal override void RenderDictionary(BinaryWriter bw)
        {
            WriteAscii(bw, Body());
        }
    }

    /// <summary>
    /// An /Outlines dictionary (the document's bookmark container).
    /// </summary>
    internal class PdfOutlines : PdfObject
    {
        /// <summary>
        /// First and Last are always written as references, so at least one top-level item must
        /// exist before rendering; a 0 here yields a reference to object 0.
        /// </summary>
        internal int First;      // first top-level outline item
        internal int Last;       // last top-level outline item
        /// <summary>
        /// For example, two top-level items, one of which has three open children, give a Count of
        /// 5.
        /// </summary>
        internal int Count;      // total descendant count

        public PdfOutlines(int objectNumber, int version = 0) : base(objectNumber, version) { }

        private string Body()
        {
            return $"<< /Type /Outlines" +
                   $" /First {PdfString.ToPdfStringF0(First)} 0 R" +
                   $" /Last {PdfString.ToPdfStringF0(Last)} 0 R" +
                   $" /Count {PdfString.ToPdfStringF0(Count)} >>";
        }

        internal override string RenderDictionary()
        {
            return Body();
        }

        internal override void RenderDictionary(BinaryWriter bw)
        {
            WriteAscii(bw, Body());
        }
    }
}
