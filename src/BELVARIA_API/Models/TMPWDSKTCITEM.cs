/*
 * Data record with the same item fields as WDSKTCITEM except company; every field, including
 * invdate and price, is a string.
 */
namespace BELVARIA_API.Models
{
    public partial class TMPWDSKTCITEM
    {
        public string barcode { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string sn { get; set; }
        public string machid { get; set; }
        public string storeno { get; set; }
        public string division { get; set; }
        public string location { get; set; }
        public string userid { get; set; }
        public string invdate { get; set; }
        public string nf { get; set; }
        public string contractno { get; set; }
        public string attachcust { get; set; }
        public string machcust { get; set; }
        public string locationcust { get; set; }
        /// <summary>
        /// price is text, so any sum or numeric comparison needs parsing first.
        /// </summary>
        public string price { get; set; }
    }
}
