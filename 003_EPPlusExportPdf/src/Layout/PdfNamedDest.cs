/*
 * Plain data that names a destination: a sheet cell given by row and column, along with its text.
 */
namespace EPPlus.Export.Pdf.Layout;

internal struct PdfNamedDest
{
	public string Name;
	public string Sheet;
	public int Row;
	public int Col;
	public string CellText;
}
