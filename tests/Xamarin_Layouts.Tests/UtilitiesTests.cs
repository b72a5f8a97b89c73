/*
 * Calls utilities' Web API helpers directly and checks the rows the app's own server then holds.
 * call runs an async helper on the phone through Phone.Run and returns the string captured by the
 * lambda. zone reads a location row straight from the server's live data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BELVARIA_API.Models;
using Newtonsoft.Json.Linq;
using WebApi;
using Xunit;

public class UtilitiesTests
{
    static string call(AppOnPhone _app, Func<Task<string>> _call)
    {
        string result = null;
        _app.Phone.Run(async () => result = await _call());
        return result;
    }

    static JObject zone(AppOnPhone _app, string _code)
    {
        // Matches on location1, and gives null when no row has that code, as after a delete.
        return _app.Api.Rows(WebApiServer.LIVE, utilities.API_LOCATIONS).OfType<JObject>().FirstOrDefault(r => (string)r["location1"] == _code);
    }

    [Fact]
    public void save_api_item_inserts_and_updates_and_delete_api_item_deletes()
    {
        using (var app = new AppOnPhone())
        {
            // With true, save_api_item inserts at the collection path; without it, the call
            // updates the row at the item path.
            Assert.Equal("Item processed successfully.", call(app, () => utilities.save_api_item(utilities.API_LOCATIONS, new location { location1 = "T900", company = "ACME" }, true)));
            Assert.Equal("ACME", (string)zone(app, "T900")["company"]);

            Assert.Equal("Item processed successfully.", call(app, () => utilities.save_api_item(utilities.API_LOCATIONS + "/T900", new location { location1 = "T900", company = "GLOBEX" })));
            Assert.Equal("GLOBEX", (string)zone(app, "T900")["company"]);

            // delete_api_item returns the response text, which contains the deleted code.
            Assert.Contains("\"T900\"", call(app, () => utilities.delete_api_item(utilities.API_LOCATIONS + "/T900")));
            Assert.Null(zone(app, "T900"));
        }
    }

    [Fact]
    public void save_api_item_and_delete_api_item_give_failures_as_ERROR_text()
    {
        using (var app = new AppOnPhone())
        {
            // An update or delete of a missing code gives text starting with "ERROR: " rather than
            // an exception, as does any call made while the API is stopped.
            Assert.StartsWith("ERROR: ", call(app, () => utilities.save_api_item(utilities.API_LOCATIONS + "/NONE", new location { location1 = "NONE" })));
            Assert.StartsWith("ERROR: ", call(app, () => utilities.delete_api_item(utilities.API_LOCATIONS + "/NONE")));

            app.StopApi();
            Assert.StartsWith("ERROR: ", call(app, () => utilities.save_api_item(utilities.API_LOCATIONS, new location { location1 = "T900" }, true)));
        }
    }

    [Fact]
    public void CreateWhereInFilter_keeps_the_rows_whose_property_is_one_of_the_values()
    {
        var zones = new List<location>
        {
            new location { location1 = "A100", company = "C1" },
            new location { location1 = "B200", company = "C1" },
            new location { location1 = "C300", company = "C2" },
        };

        // The filter is an expression, so it can be applied to an IQueryable. It keeps A100 and
        // C300, drops B200, and leaves them in list order.
        var filter = utilities.CreateWhereInFilter<location, string>(x => x.location1, new[] { "A100", "C300" });

        Assert.Equal(new[] { "A100", "C300" }, zones.AsQueryable().Where(filter).Select(x => x.location1));
    }
}
