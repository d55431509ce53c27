using System;
using OfficeOpenXml;
using Xunit;

namespace EPPlus.Tests
{
    public class PackagingTests
    {
        [Fact]
        public void GetRelativeUriGoesUpToTheSharedFolder()
        {
            var uri = PackUriHelperMonoSafe.GetRelativeUri(new Uri("/xl/worksheets/sheet1.xml", UriKind.Relative), new Uri("/xl/media/image1.png", UriKind.Relative));

            Assert.Equal("../media/image1.png", uri.ToString());
        }

        [Fact]
        public void NextRelationshipIdCountsUpOnEachRead()
        {
            var first = PackagePartForMono.NextRelationshipID;
            var second = PackagePartForMono.NextRelationshipID;

            Assert.StartsWith("rID", first);
            Assert.Equal(int.Parse(first.Substring(3)) + 1, int.Parse(second.Substring(3)));
        }
    }
}
