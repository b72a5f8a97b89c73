/*
 * Data record whose month and day are stored as strings, not numbers, alongside a description and
 * status.
 */
namespace BELVARIA_API.Models
{
    public partial class DaysHoliday
    {
        public string holiday_month { get; set; }
        public string holiday_day { get; set; }
        public string holiday_desc { get; set; }
        public string status { get; set; }
    }
}
