using System.Collections.Generic;
using System.Linq;
using BELVARIA_API.Models;
using Xunit;

public class UtilitiesTests
{
    [Fact]
    public void CreateWhereInFilter_keeps_the_rows_whose_property_is_one_of_the_values()
    {
        var zones = new List<location>
        {
            new location { location1 = "A100", company = "C1" },
            new location { location1 = "B200", company = "C1" },
            new location { location1 = "C300", company = "C2" },
        };

        var filter = utilities.CreateWhereInFilter<location, string>(x => x.location1, new[] { "A100", "C300" });

        Assert.Equal(new[] { "A100", "C300" }, zones.AsQueryable().Where(filter).Select(x => x.location1));
    }
}
