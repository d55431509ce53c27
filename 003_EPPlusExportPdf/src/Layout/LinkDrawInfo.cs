/*
 * Plain data holding a rectangle plus a target given as a URI or a sheet cell, with tooltip text.
 */
namespace EPPlus.Export.Pdf.Layout;

internal struct LinkDrawInfo
{
	public double X;
	public double Y;
	public double Width;
	public double Height;
	public string Uri;
	public string TargetSheet;
	public int TargetRow;
	public int TargetColumn;
	public string ToolTip;
}
