/*
 * Same two fields as userprofile: a logon and an Optioncode string.
 */
namespace BELVARIA_API.Models
{
    public partial class userproftmp
    {
        public string logon { get; set; }
        public string Optioncode { get; set; }
    }
}
