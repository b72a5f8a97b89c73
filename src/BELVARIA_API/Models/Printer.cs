/*
 * Data record with a short printno plus Description, NetworkAddress and status strings.
 */
namespace BELVARIA_API.Models
{
    public partial class Printer
    {
        public short printno { get; set; }
        public string Description { get; set; }
        public string NetworkAddress { get; set; }
        public string status { get; set; }
    }
}
