/*
 * Data record with a logon, a required datein, a decimal priority, start and end strings, a
 * process bool and ten generic text fields.
 */
using System;

namespace BELVARIA_API.Models
{
    public partial class action
    {
        /// <summary>
        /// Named action1 because C# forbids a member sharing its class name, action.
        /// </summary>
        public string action1 { get; set; }
        public string logon { get; set; }
        public System.DateTime datein { get; set; }
        public decimal priority { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        /// <summary>
        /// A plain bool, so it defaults to false when not set.
        /// </summary>
        public bool process { get; set; }
        public string txtfld1 { get; set; }
        public string txtfld2 { get; set; }
        public string txtfld3 { get; set; }
        public string txtfld4 { get; set; }
        public string txtfld5 { get; set; }
        public string txtfld6 { get; set; }
        public string txtfld7 { get; set; }
        public string txtfld8 { get; set; }
        public string txtfld9 { get; set; }
        public string txtfld10 { get; set; }

    }
}
