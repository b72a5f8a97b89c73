/*
 * Drives the Inquiry page. After a 6-character badge, each item typed is looked up, its details
 * are shown, and an II transaction is posted to the live site. atInquiryItem signs in and brings a
 * fresh app to the item step.
 */
using Xunit;

/// <summary>
/// Inquiry: badge, then item.
/// </summary>
public class InquiryTests
{
    static string atInquiryItem(AppOnPhone _app)
    {
        _app.SignIn();
        return _app.Do("tap Inquiry", "type txt_Badge 123456");
    }

    [Fact]
    public void An_item_of_the_list_shows_its_details_and_posts_an_II_transaction()
    {
        using (var app = new AppOnPhone())
        {
            atInquiryItem(app);

            string screen = app.Do("type txt_Item 1000001");

            // Each value only has to appear somewhere on the screen; labels and order are not
            // checked.
            foreach (string shown in new[] { "Dell", "Latitude 5520", "DL5520-0001", "A100", "M-001", "1299.00" })
            {
                Assert.Contains(shown, screen);
            }
            // The item field is emptied after the lookup, ready for the next item.
            Assert.Contains("[txt_Item] Enter Item: " + System.Environment.NewLine, screen);
            var posted = Assert.Single(app.Transactions());
            Assert.Equal("II", (string)posted["action"]);
            Assert.Equal("1000001", (string)posted["barcode"]);
            // The posted description joins three of the shown values with hyphens.
            Assert.Equal("Dell-Latitude 5520-M-001", (string)posted["description"]);
        }
    }

    [Fact]
    public void An_item_only_in_open_transactions_shows_them_and_an_unknown_one_does_not_exist()
    {
        using (var app = new AppOnPhone())
        {
            atInquiryItem(app);

            // 9000001 is found only among open transactions, so their description and serial are
            // shown instead.
            string screen = app.Do("type txt_Item 9000001");
            Assert.Contains("Desc" + System.Environment.NewLine + "Label printer", screen);
            Assert.Contains("LP-7788", screen);

            Assert.Contains("Item does not exist.", app.Do("type txt_Item 5555"));

            var posted = app.Transactions();
            // Both lookups post, including the unknown 5555, so two rows are expected.
            Assert.Equal(2, posted.Length);
            Assert.Equal("Label printer", (string)posted[0]["description"]);
            Assert.Equal("5555", (string)posted[1]["barcode"]);
        }
    }

    [Fact]
    public void An_item_that_neither_lookup_reaches_is_not_recorded_with_the_last_ones_details()
    {
        using (var app = new AppOnPhone())
        {
            atInquiryItem(app);
            app.Do("type txt_Item 1000001");
            // With the API stopped, looking up 1000003 fails. The alerts are dismissed and the API
            // is restarted, and still nothing new is posted. A failed lookup must therefore not
            // post a row carrying the previous item's details.
            app.StopApi();

            Assert.Contains("** Item - Error Connection:", app.Do("type txt_Item 1000003", "answer OK"));
            app.RestartApi();
            app.Do("answer OK");

            Assert.Empty(app.Transactions());
        }
    }

    [Fact]
    public void Inquiry_refuses_a_short_badge_and_refresh_resets_it()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();
            Assert.Contains("Invalid. Badge needs to be 6 characters.", app.Do("tap Inquiry", "type txt_Badge 12345"));

            app.Do("type txt_Badge 123456", "type txt_Item 1000001");
            // Refresh returns to the badge step and clears the details shown for the last item.
            string screen = app.Do("tap refresh");
            Assert.Contains("[txt_Badge] Enter Badge: " + System.Environment.NewLine, screen);
            Assert.DoesNotContain("Dell", screen);
        }
    }
}
