/*
 * Exercises the camera scan. Tapping a scan button opens a scanner page titled for its field, and
 * "scan" shows a label to the phone's camera. The decoded text is fed into that field and marked
 * as scanned, so the posted row's scan flags become Y.
 */
using Xunit;
using ZXing;

/// <summary>
/// The camera scan of utilities.goScan.
/// </summary>
public class ScanTests
{
    [Fact]
    public void A_Code_39_label_feeds_badge_zone_and_item_as_scanned()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();
            app.Do("tap Counting");

            Assert.StartsWith("== * SCAN BADGE * ==", app.Do("tap btn_BadgeScan"));
            // The scanned badge fills the field and disables it, so the page has moved on to the
            // zone step.
            Assert.Contains("[txt_Badge] Enter Badge: 123456 (disabled)", app.Do("scan 123456"));
            Assert.StartsWith("== * SCAN ZONE * ==", app.Do("tap btn_ZoneScan"));
            app.Do("scan A100");
            Assert.StartsWith("== * SCAN ITEM * ==", app.Do("tap btn_ItemScan"));

            string screen = app.Do("scan 1000001");

            // After an item scan the scanner page stays open for the next item, yet the item has
            // already been posted.
            Assert.StartsWith("== * SCAN ITEM * ==", screen);
            var posted = Assert.Single(app.Transactions());
            Assert.Equal("1000001", (string)posted["barcode"]);
            Assert.Equal("A100", (string)posted["location"]);
            Assert.Equal("Y", (string)posted["flagscanbadge"]);
            Assert.Equal("Y", (string)posted["flagscanloc"]);
            Assert.Equal("Y", (string)posted["flagscanitem"]);
        }
    }

    [Fact]
    public void The_scanner_toggles_the_torch_reads_no_other_symbology_and_Cancel_feeds_nothing()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();
            app.Do("tap Inquiry", "tap btn_BadgeScan");

            Assert.Contains("(torch on)", app.Do("tap Flash"));
            Assert.DoesNotContain("(torch on)", app.Do("tap Flash"));
            // A QR code with the same text is not decoded, since the scanner only reads the
            // formats in its options, so the page stays open.
            Assert.StartsWith("== * SCAN BADGE * ==", app.Phone.Scan("123456", BarcodeFormat.QR_CODE));

            // Cancel returns to Inquiry and feeds nothing, so the badge stays empty.
            string screen = app.Do("tap Cancel");
            Assert.StartsWith("== Inquiry ==", screen);
            Assert.Contains("[txt_Badge] Enter Badge: " + System.Environment.NewLine, screen);

            app.Do("tap btn_BadgeScan", "scan 123456", "tap btn_ItemScan");
            // Scanning on Inquiry shows the item's details and posts one row flagged as scanned.
            Assert.Contains("Zebra", app.Do("scan 1000003"));
            Assert.Equal("Y", (string)Assert.Single(app.Transactions())["flagscanitem"]);
        }
    }
}
