/*
 * Pairs a badge string with a name string.
 */
namespace BELVARIA_API.Models
{
    public partial class employee
    {
        public string badge { get; set; }
        public string name { get; set; }
    }
}
