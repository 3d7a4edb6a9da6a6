/*
 * Checks the history list's value converters: photo icon visibility from a count, icons from scan
 * type and sync status, and the reference label.
 */
using TALDEVAN.Models;
using Xunit;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Tests.Capture
{
    public class ConverterTests
    {
        [Theory]
        [InlineData(0, "1", false)]
        [InlineData(1, "1", true)]
        [InlineData(2, "3", false)]
        [InlineData(3, "3", true)]
        public void HistoryShowsOnePhotoIconPerPhoto(int photos, string icon, bool visible)
        {
            // The parameter is the icon's number. One photo shows icon 1, but two photos do not
            // yet show icon 3.
            Assert.Equal(visible, Count2VisibleConverter.Instance.Convert(photos, typeof(bool), icon, null));
        }

        [Fact]
        public void IconsFollowScanTypeAndSyncStatus()
        {
            Assert.Equal('\uF02A', ScanTypetoIconConverter.Instance.Convert(BarCodeType.Code39, null, null, null));
            Assert.Equal('\uF029', ScanTypetoIconConverter.Instance.Convert(BarCodeType.Datamatrix, null, null, null));
            // A null scan type gives an empty string rather than a glyph.
            Assert.Equal("", ScanTypetoIconConverter.Instance.Convert(null, null, null, null));
            Assert.Equal('\uF021', SyncStatustoIconConverter.Instance.Convert(EventStatus.Offline, null, null, null));
            Assert.Equal('\uF071', SyncStatustoIconConverter.Instance.Convert(EventStatus.TransmissionFailed, null, null, null));
            // The type and the number are joined with " - ".
            Assert.Equal("HBN - H1", EventRefCodeNumberConverter.Instance.Convert(new EventSubmitModel { RefType = "HBN", RefNumber = "H1" }, null, null, null));
        }
    }
}
