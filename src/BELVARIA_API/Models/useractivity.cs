/*
 * Data record with a logon, a pollidip, a required actdate, and ptcscreen and value strings.
 */
using System;

namespace BELVARIA_API.Models
{
    public partial class useractivity
    {
        public string logon { get; set; }
        public string pollidip { get; set; }
        public System.DateTime actdate { get; set; }
        public string ptcscreen { get; set; }
        public string value { get; set; }
    }
}
