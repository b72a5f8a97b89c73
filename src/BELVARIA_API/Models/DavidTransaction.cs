/*
 * Data record holding action, badge, location, barcode, sn and description strings, a datein
 * timestamp and three flagscan strings.
 */
using System;

namespace BELVARIA_API.Models
{
    public partial class DavidTransaction
    {
        public string action { get; set; }
        public string badge { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so a record built without it carries DateTime.MinValue instead of
        /// null.
        /// </summary>
        public System.DateTime datein { get; set; }
        public string location { get; set; }
        public string barcode { get; set; }
        public string sn { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Flags are strings, not bools; the matching statics in utilities start at "N".
        /// </summary>
        public string flagscanbadge { get; set; }
        public string flagscanloc { get; set; }
        public string flagscanitem { get; set; }
    }
}
