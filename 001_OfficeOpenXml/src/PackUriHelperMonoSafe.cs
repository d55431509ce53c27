/*
 * Computes a relative URI between two package parts, and rebuilds it from the paths' shared prefix
 * when the packaging library returns one starting with "/".
 */
using System;

namespace OfficeOpenXml
{
	public class PackUriHelperMonoSafe
	{ 
		public static Uri GetRelativeUri(Uri sourcePartUri, Uri targetPartUri)
		{
			Uri item = System.IO.Packaging.PackUriHelper.GetRelativeUri(sourcePartUri, targetPartUri);
			if (item.ToString().StartsWith("/"))
			{
				string sourcePath = sourcePartUri.ToString();
				string targetPath = targetPartUri.ToString();

				// Compare the segments to see where path is branched

				int ii = 0;
				for (ii = 0; ii < targetPath.Length && ii < sourcePath.Length && targetPath[ii] == sourcePath[ii]; ii++) ;

				ii = targetPath.Substring(0, ii).LastIndexOf("/") + 1;

				string PathResult = targetPath.Substring(ii);
				if (ii > 0)
				{
					// Each "/" left in the source path past the shared folder adds one "../"; for
					// example, "/xl/a.xml" to "/b.xml" gives "../b.xml".
					for (; ii < sourcePath.Length; ii++)
					{
						if (sourcePath[ii] == '/')
							PathResult = "../" + PathResult;
					}
				}
				item = new Uri(PathResult, UriKind.Relative);
			}
			return item;
		}
	}
}
