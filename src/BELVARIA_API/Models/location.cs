/*
 * validate_zone matches location1 and company against these names in its OData filter.
 */
namespace BELVARIA_API.Models
{
    public partial class location
    {
        public string location1 { get; set; }
        public string company { get; set; }
    }
}
