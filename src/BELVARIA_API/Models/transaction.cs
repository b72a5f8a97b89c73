/*
 * Data record with every H_Transactions field plus a flagfile string; utilities names its
 * controller transactions.
 */
using System;

namespace BELVARIA_API.Models
{
    public partial class transaction
    {
        public string action { get; set; }
        public string badge { get; set; }
        /// <summary>
        /// Non-nullable DateTime; leaving it unset sends DateTime.MinValue when save_api_item
        /// serializes the record.
        /// </summary>
        public System.DateTime datein { get; set; }
        public string location { get; set; }
        public string barcode { get; set; }
        public string sn { get; set; }
        public string description { get; set; }
        public string flagfile { get; set; }
        public string flagscanbadge { get; set; }
        public string flagscanloc { get; set; }
        public string flagscanitem { get; set; }

        public string company { get; set; }
        public string division { get; set; }
    }
}
