/*
 * Each read of NextRelationshipID returns the next ID from a shared static counter: "rID1", then
 * "rID2".
 */
namespace OfficeOpenXml
{
	public class PackagePartForMono
	{
		static int FNextRelationshipID = 1;
		public static string NextRelationshipID
		{
			get
			{
				string result = "rID" + FNextRelationshipID.ToString();
				FNextRelationshipID++;
				return result;
			}
		}
	}

}
