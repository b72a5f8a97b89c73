/*
 * Drives the Counting page the way a user would: it types into named fields and reads back the
 * screen text. Each test builds its own AppOnPhone, which starts the app on a fresh data folder
 * against its own Web API, and disposes it afterwards. The tests check what the screen shows and
 * also the transactions posted to the live site. AppOnPhone.Transactions skips the rows the server
 * held at start, so an empty result means the app posted nothing.
 */
using System.Linq;
using Xunit;

/// <summary>
/// Counting: badge, zone, item.
/// </summary>
public class CountingTests
{
    [Fact]
    public void A_known_item_in_its_zone_is_counted()
    {
        using (var app = new AppOnPhone())
        {
            app.AtCountingItem();

            string screen = app.Do("type txt_Item 1000001");

            Assert.Contains("Item processed successfully.", screen);
            Assert.Contains("Last Item 1000001 - Latitude 5520", screen);
            // Exactly one "sound: " line is expected for a plain success; the confirm case in a
            // later test expects two.
            Assert.Single(screen.Split('\n'), line => line.StartsWith("sound: "));
            // Assert.Single also returns the one posted row, so the asserts below read its JSON
            // fields by name.
            var posted = Assert.Single(app.Transactions());
            Assert.Equal("CI", (string)posted["action"]);
            Assert.Equal("123456", (string)posted["badge"]);
            Assert.Equal("A100", (string)posted["location"]);
            Assert.Equal("1000001", (string)posted["barcode"]);
            Assert.Equal("N", (string)posted["flagfile"]);
            Assert.Equal("ACME", (string)posted["company"]);
        }
    }

    [Fact]
    public void Badge_zone_and_item_are_refused_when_their_length_or_zone_is_wrong()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();
            app.Do("tap Counting");

            Assert.Contains("Invalid. Badge needs to be 6 characters.", app.Do("type txt_Badge 12345"));
            // A 7-character badge also leaves Zone disabled, so the length rule refuses values
            // that are too long as well as too short. Only exactly 6 characters enables the next
            // field.
            Assert.Contains("[txt_Zone] Enter Zone:  (disabled)", app.Do("type txt_Badge 1234567"));
            Assert.Contains("[txt_Zone] Enter Zone: ", app.Do("type txt_Badge 123456"));

            // Zone works the same way with exactly 4 characters. Besides the length, the zone must
            // also exist for the user's company, or Item stays disabled.
            Assert.Contains("Invalid. Zone needs to be 4 characters.", app.Do("type txt_Zone A10"));
            string screen = app.Do("type txt_Zone G100");
            Assert.Contains("Invalid. Zone does not exist at ACME", screen);
            Assert.Contains("[txt_Item] Enter Item:  (disabled)", screen);
            // Lower-case a100 enables Item, so the zone lookup does not depend on letter case.
            Assert.Contains("[txt_Item] Enter Item: ", app.Do("type txt_Zone a100"));

            // A 15-character item is already refused, so the longest item accepted is 14
            // characters.
            Assert.Contains("Invalid. Item length must be less than 15 characters.", app.Do("type txt_Item 123456789012345"));
            // A value of only whitespace after the field name counts as a blank item.
            Assert.Contains("Invalid. Item cannot be blank.", app.Do("type txt_Item  "));
            // None of the refused inputs above posts a transaction.
            Assert.Empty(app.Transactions());
        }
    }

    [Fact]
    public void An_item_last_seen_in_another_zone_asks_first_NO_goes_back_to_the_zone_and_YES_posts()
    {
        using (var app = new AppOnPhone())
        {
            app.AtCountingItem();

            string screen = app.Do("type txt_Item 1000002");
            Assert.Contains("** Confirm Item: Are you sure Item belongs to Zone A100? [YES][NO]", screen);
            // Two sound lines here, against one for the plain success in the first test.
            Assert.Equal(2, screen.Split('\n').Count(line => line.StartsWith("sound: ")));

            // NO clears the zone and disables Item again, so the user must re-enter the zone
            // before any item.
            screen = app.Do("answer NO");
            Assert.Contains("[txt_Zone] Enter Zone: " + System.Environment.NewLine, screen);
            Assert.Contains("[txt_Item] Enter Item:  (disabled)", screen);
            Assert.Empty(app.Transactions());

            // 1000003 raises the same kind of confirmation, so it is the YES answer that posts it.
            app.Do("type txt_Zone A100", "type txt_Item 1000003");
            Assert.Contains("Item processed successfully.", app.Do("answer YES"));
            Assert.Equal("1000003", (string)Assert.Single(app.Transactions())["barcode"]);
        }
    }

    [Fact]
    public void An_unknown_item_is_accepted_with_serial_and_description_within_their_lengths()
    {
        using (var app = new AppOnPhone())
        {
            app.AtCountingItem();

            Assert.Contains("** Confirm Item: Item does not exist. Accept?", app.Do("type txt_Item 7777777"));
            Assert.Contains("[txt_Item] Enter Item: " + System.Environment.NewLine, app.Do("answer NO"));

            app.Do("type txt_Item 7777777");
            // YES on an unknown item does not post; it opens the form for the new item's details.
            Assert.Contains("[btn_SubmitNew] Submit New Item", app.Do("answer YES"));

            // Lengths are checked when Submit is tapped. 21 S's is one over the serial limit of
            // 20, and 121 D's is one over the description limit of 120.
            Assert.Contains("Invalid. Serial must be less than 21 characters.", app.Do("fill txt_Serial " + new string('S', 21), "tap Submit New Item"));
            Assert.Contains("Invalid. Description must be less than 121 characters.", app.Do("fill txt_Serial SN-1", "fill txt_Description " + new string('D', 121), "tap Submit New Item"));
            Assert.Empty(app.Transactions());

            // Once both fields fit, one transaction is posted with sn and description, and the
            // item is shown as the last item.
            Assert.Contains("Last Item 7777777 - ", app.Do("fill txt_Description Handheld scanner", "tap Submit New Item"));
            var posted = Assert.Single(app.Transactions());
            Assert.Equal("SN-1", (string)posted["sn"]);
            Assert.Equal("Handheld scanner", (string)posted["description"]);
        }
    }

    [Fact]
    public void The_scanner_prefix_is_dropped_and_marks_each_field_scanned()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();
            // A leading '>' marks a value as scanned and is stripped before use, as the posted
            // barcode 1000001 shows.
            app.Do("tap Counting", "type txt_Badge >123456", "type txt_Zone >A100", "type txt_Item >1000001");
            // The same item typed without the prefix posts a second row, whose flagscanitem is N.
            app.Do("type txt_Item 1000001");

            var posted = app.Transactions();
            // Rows come back in posting order, so index 0 is the one entered with prefixes.
            Assert.Equal(new[] { "Y", "Y", "Y" }, new[] { "flagscanbadge", "flagscanloc", "flagscanitem" }.Select(f => (string)posted[0][f]));
            Assert.Equal("1000001", (string)posted[0]["barcode"]);
            Assert.Equal("N", (string)posted[1]["flagscanitem"]);
        }
    }

    [Fact]
    public void Refresh_resets_the_page_to_the_badge_step()
    {
        using (var app = new AppOnPhone())
        {
            app.AtCountingItem();

            // Refresh clears the badge and disables Zone again.
            string screen = app.Do("tap refresh");

            Assert.Contains("[txt_Badge] Enter Badge: " + System.Environment.NewLine, screen);
            Assert.Contains("[txt_Zone] Enter Zone:  (disabled)", screen);
        }
    }
}
