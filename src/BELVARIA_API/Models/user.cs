/*
 * Data record for an app user; at startup App rebuilds one from stored properties, filling only
 * logon, company and division, so the other fields stay null.
 */
using System;

namespace BELVARIA_API.Models
{
    public partial class user
    {
        /// <summary>
        /// App treats the user as logged in whenever this logon's key exists in
        /// Application.Current.Properties.
        /// </summary>
        public string logon { get; set; }
        public string pass { get; set; }
        public string name { get; set; }
        public string pollidip { get; set; }
        public string access { get; set; }
        public string codstore { get; set; }
        public string lastfield { get; set; }
        public string endfield { get; set; }
        public Nullable<decimal> record { get; set; }
        public string mess { get; set; }
        public Nullable<bool> enterflag { get; set; }
        public string ptctype { get; set; }
        public Nullable<System.DateTime> datetimestamp { get; set; }
        public string ptcscreen { get; set; }
        public string errfield { get; set; }
        /// <summary>
        /// printno, label1 and label2 are nullable shorts, unlike Printer.printno, which is a plain
        /// short.
        /// </summary>
        public Nullable<short> printno { get; set; }
        public Nullable<short> label1 { get; set; }
        public Nullable<short> label2 { get; set; }
        public string email { get; set; }
        public string status { get; set; }
        public string company { get; set; }
        public string division { get; set; }
    }
}
