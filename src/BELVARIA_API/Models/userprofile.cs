/*
 * Pairs a logon string with an Optioncode string.
 */
namespace BELVARIA_API.Models
{
    public partial class userprofile
    {
        public string logon { get; set; }
        public string Optioncode { get; set; }
    }
}
