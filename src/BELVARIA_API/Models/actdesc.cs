/*
 * Pairs an action string with a descript string; utilities names its controller actdescs.
 */
namespace BELVARIA_API.Models
{
    public partial class actdesc
    {
        public string action { get; set; }
        public string descript { get; set; }
    }
}
