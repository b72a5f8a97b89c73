/*
 * Runs a three-step stock count: a badge, then a zone, then an item are entered by keyboard,
 * hardware scanner or camera, and each step that passes unlocks the next. OnEntryCompleted sends
 * the finished entry to processBadge, processZone or processItem. processItem looks the item up
 * over OData in the item list and in the transaction history to find where it is expected. It asks
 * for confirmation when the zone differs or the item is unknown, then insert_counting posts a "CI"
 * transaction. Fields on utilities (m_location, m_model and three scan flags) carry state between
 * these calls, and resetPage restores all of it.
 */
namespace Xamarin_Layouts
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Diagnostics;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using Xamarin.Forms;
	using BELVARIA_API.Models;
	using Newtonsoft.Json;

    public partial class CountingPage : ContentPage
    {
        public CountingPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await utilities.checkIsTestMode (lbl_Message);
            // Focus is put on the badge entry, which is the only step enabled at the start.
            txt_Badge.Focus();

        }

        /// <summary>
        /// The submit button is disabled while loading, so a new-item save cannot be started again
        /// while a request or dialog is still pending.
        /// </summary>
        private void showLoading (Boolean _isShow)
        {
            ai_Loading.IsRunning = _isShow;
            ai_Loading.IsVisible = _isShow;
            btn_SubmitNew.IsEnabled = !_isShow;

        }

        /// <summary>
        /// Single quotes are doubled first to follow OData string-literal escaping, so O'Neil
        /// becomes O''Neil, and only then percent-encoded for the query string. Null gives an empty
        /// string, so the filter compares against ''.
        /// </summary>
        private static string odataLiteral (string _value)
        {
            if (_value == null) { return ""; }
            return Uri.EscapeDataString(_value.Replace("'", "''"));
        }

        /// <summary>
        /// Puts the page back to step one: only the badge input and its scan button are enabled,
        /// the new-item fields and submit button are hidden, every entry and message is empty, and
        /// all three scan flags return to "N".
        /// </summary>
        private void resetPage() {
            txt_Badge.IsEnabled = true;
            btn_BadgeScan.IsEnabled = true;
            txt_Zone.IsEnabled = false;
            btn_ZoneScan.IsEnabled = false;
            txt_Item.IsEnabled = false;
            btn_ItemScan.IsEnabled = false;
            btn_SubmitNew.IsVisible = false;
            txt_Serial.IsVisible = false;
            txt_Description.IsVisible = false;

            txt_Badge.Text = "";
            txt_Zone.Text = "";
            txt_Item.Text = "";
            txt_Description.Text = "";
            txt_Serial.Text = "";

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            utilities.m_location = "";
            utilities.m_model = "";
            utilities.m_flagscanbadge = "N";
            utilities.m_flagscanloc = "N";
            utilities.m_flagscanitem = "N";

            txt_Badge.Focus ();

        }

        /// <summary>
        /// Only a toolbar item whose text is exactly "refresh" has an effect; any other item is
        /// ignored.
        /// </summary>
        protected void OnToolbarItemClicked(object sender, EventArgs args)
        {
            var item = (ToolbarItem)sender;

            if (item.Text == "refresh") {
                resetPage ();
            }
        }

        /// <summary>
        /// Removes focus from the page and from all five entries before a camera scan is opened.
        /// </summary>
        private void scanHelper()
        {
            this.Unfocus();
            txt_Badge.Unfocus();
            txt_Description.Unfocus();
            txt_Item.Unfocus();
            txt_Serial.Unfocus();
            txt_Zone.Unfocus();
        }


        /// <summary>
        /// Single handler for the badge, zone and item entries; the sender decides which step is
        /// processed, and at most one branch matches.
        /// </summary>
        protected async void OnEntryCompleted(object sender, EventArgs args)
        {
            Entry txt = (Entry)sender;

            showLoading (true);

            // Prefixed text gives isScan true and isCameraScan false; any other text, typed by
            // hand included, gives isScan false and isCameraScan true.
            bool isCameraScan = true;
            bool isScan = false;
            string sBarcode = txt.Text.Trim();

            //Prefixed barcode - comes from the hardware scanner
            if (sBarcode.StartsWith(utilities.m_SCAN_PREFIX))
            {
                isScan = true;
                isCameraScan = false;
            }

            // The prefix is tested on the raw trimmed text, before trimFormatScannedSKU reformats
            // it.
            sBarcode = utilities.trimFormatScannedSKU(sBarcode);


            //Badge
            if (txt == txt_Badge) {
                await processBadge (sBarcode, isScan);
            }


            //Zone
            if (txt == txt_Zone) {
                await processZone (sBarcode, isScan);
            }

           

            //Item
            if (txt == txt_Item ) {
                await processItem (sBarcode, isScan, isCameraScan);
            }

            // The spinner stays up through any confirmation dialog, because each step awaits its
            // alerts before returning here.
            showLoading (false);

        }

        /// <summary>
        /// A badge must be exactly 6 characters; "12345" is rejected here without calling
        /// validate_badge. The scan flag is reset to "N" first, so a failed attempt never keeps an
        /// earlier "Y". The returned string is always empty.
        /// </summary>
        public async Task<string> processBadge(string _badge, Boolean _isScan) {

            int iBadgeLen = 6;

            utilities.m_flagscanbadge = "N";

            lbl_Message.Text = "";
            lbl_Message2.Text = "";


            //Not valid badge - don't process
            if (_badge == "" || _badge.Length != iBadgeLen)
            {
                lbl_Message.Text = "Invalid. Badge needs to be " + iBadgeLen.ToString() + " characters." ;
                txt_Badge.Text = "";
                txt_Badge.Focus();
                return "";
            }

            //Check if badge exists
            if (await utilities.validate_badge(_badge, lbl_Message))
            {
                txt_Badge.Text = _badge;
                // On success the badge is locked and the zone step unlocked; it stays locked until
                // resetPage runs.
                txt_Badge.IsEnabled = false;
                btn_BadgeScan.IsEnabled = false;
                txt_Zone.IsEnabled = true;
                btn_ZoneScan.IsEnabled = true;
                txt_Zone.Focus();

                if (_isScan) { utilities.m_flagscanbadge = "Y"; }
            }
            else {
                txt_Badge.Text = "";
                txt_Badge.Focus();
            }

            return "";
        }

        /// <summary>
        /// A zone must be exactly 4 characters. When validate_zone fails, its message in
        /// lbl_Message is replaced by one that names the user's company.
        /// </summary>
        public async Task<string> processZone(string _zone, Boolean _isScan) {

            int iLen = 4;

            utilities.m_flagscanloc = "N";

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            //Not valid Zone - don't process
            if (_zone == "" || _zone.Length != iLen)
            {
                lbl_Message.Text = "Invalid. Zone needs to be " + iLen.ToString() + " characters.";
                txt_Zone.Text = "";
                txt_Zone.Focus();
                return "";
            }

            //Check if Zone valid
            if (await utilities.validate_zone(_zone, lbl_Message))
            {
                txt_Zone.Text = _zone;
                txt_Zone.IsEnabled = false;
                btn_ZoneScan.IsEnabled = false;
                txt_Item.IsEnabled = true;
                btn_ItemScan.IsEnabled = true;

                txt_Item.Focus();

                if (_isScan) { utilities.m_flagscanloc = "Y"; }

            }
            else
            {
                lbl_Message.Text = "Invalid. Zone does not exist at " + App.UserContainer.company;
                txt_Zone.Text = "";
                txt_Zone.Focus();
            }

            return "";
        }

        /// <summary>
        /// An item must be 1 to 14 characters after trimming and formatting; a 15-character barcode
        /// is rejected before any request.
        /// </summary>
        public async Task<string> processItem(string _item, Boolean _isScan, Boolean _isCameraScan) {

            utilities.m_flagscanitem = "N";

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            if (_item == "") {
                lbl_Message.Text = "Invalid. Item cannot be blank.";
                txt_Item.Text = "";
                txt_Item.Focus();
                return "";
            }

            if (_item.Length > 14) {
                lbl_Message.Text = "Invalid. Item length must be less than 15 characters.";
                txt_Item.Text = "";
                txt_Item.Focus();
                return "";
            }

            //Check if exists remote belvaria_items
            bool itemExists = await validate_item(_item);

            //Check if item was scanned before and found its previous location from transactions
            string itemLocation = utilities.m_location;
            // validate_item_transactions clears m_location on entry, so the location found by
            // validate_item was copied to itemLocation just above, to be restored when the history
            // has no match.
            bool isLocationFound = await validate_item_transactions (_item);

            // Item is in the item list but has no open transaction: its listed location becomes
            // the expected one again.
            if (itemExists && !isLocationFound) {
                utilities.m_location = itemLocation;
            }

            // A match in either source counts as a known item. When both match, the newest
            // transaction's location wins, because that lookup ran last.
            if (isLocationFound == true || itemExists == true) {
                itemExists = true;
            }


            if (itemExists)
            {
                txt_Item.Text = _item;
                txt_Serial.Text = "";
                txt_Description.Text = "";

                // Compared trimmed and case-insensitively, so a stored "ab12 " matches zone
                // "AB12"; an empty m_location never matches a 4-character zone.
                if (utilities.m_location.Trim().ToUpper() != txt_Zone.Text.Trim().ToUpper()) {
                    utilities.playSoundDouble ();

                    // YES saves the count anyway. NO clears zone and item and returns to the zone
                    // step, with the badge kept.
                    bool isContinue = await DisplayAlert("Confirm Item", "Are you sure Item belongs to Zone " + txt_Zone.Text.Trim().ToUpper() +  "?", "YES", "NO");
                    if (isContinue == true) {
                        if (_isScan) { utilities.m_flagscanitem = "Y"; }
                        await insert_counting ();
                    } else {
                        txt_Zone.Text = "";
                        txt_Item.Text = "";
                        txt_Zone.IsEnabled = true;
                        btn_ZoneScan.IsEnabled = true;
                        txt_Item.IsEnabled = false;
                        btn_ItemScan.IsEnabled = false;
                        txt_Zone.Focus ();
                    }
                } else {
                    if (_isScan) { utilities.m_flagscanitem = "Y"; }
                    await insert_counting ();

                    utilities.playSoundSingle ();

                    // The camera is reopened for the next item only when both flags are true.
                    if (_isScan && _isCameraScan) {
                        scanHelper ();
                        await utilities.goScan (utilities.m_ITEM, true);
                    }
                }


            }
            else
            {
                // Unknown item: YES shows the serial and description fields and the submit button.
                // The save then waits for btn_SubmitNewClicked instead of happening here.
                utilities.playSoundDouble();

                //Insert new Item.
                bool isContinue = await DisplayAlert("Confirm Item", "Item does not exist. Accept? ", "YES", "NO");
                if (isContinue == true)
                {
                    txt_Item.Text = _item;
                    txt_Serial.IsVisible = true;
                    txt_Description.IsVisible = true;
                    btn_SubmitNew.IsVisible = true;
                    btn_SubmitNew.IsEnabled = true;

                    txt_Serial.Text = "";
                    txt_Description.Text = "";
                    txt_Item.IsEnabled = false;
                    btn_ItemScan.IsEnabled = false;
                    txt_Serial.Focus();
                    if (_isScan) { utilities.m_flagscanitem = "Y"; }
                }
                else
                {
                    txt_Item.Text = "";
                    txt_Item.Focus();
                }

            }
            return "";
        }

        /// <summary>
        /// The button's CommandParameter is compared with the three scan-type constants; a value
        /// matching none of them opens no scanner.
        /// </summary>
        protected async void scan_Clicked (object sender, EventArgs args) {
            var btn = (Button)sender;
            var scanType = btn.CommandParameter.ToString();

            scanHelper ();


            if (scanType == utilities.m_BADGE) { await utilities.goScan (utilities.m_BADGE, true); }
            if (scanType == utilities.m_ZONE) { await utilities.goScan (utilities.m_ZONE, true); }
            if (scanType == utilities.m_ITEM) { await utilities.goScan (utilities.m_ITEM, true); }

        }

        /// <summary>
        /// m_location and m_model are cleared first, so they are empty whenever no item is found,
        /// the status is not a success, or the call throws.
        /// </summary>
        private async Task<bool> validate_item (string _item) {

            utilities.m_location = "";
            utilities.m_model = "";

            bool isValid = false;

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            try
            {
                string baseurl = await utilities.getBaseAPIURL();
                string url = baseurl + utilities.API_WDSKTCITEMS;
                // Filters the item list by barcode and by the user's company, then keeps the first
                // row returned.
                url = url + "?$filter=barcode%20eq%20'" + odataLiteral(_item) + "'%20and%20company%20eq%20'" + odataLiteral(App.UserContainer.company) + "'";

                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    // A non-success status returns false with no message, so processItem treats it
                    // the same as an unknown item.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        ODataResponse<BELVARIA_API.Models.WDSKTCITEM> dataTop = JsonConvert.DeserializeObject<ODataResponse<BELVARIA_API.Models.WDSKTCITEM>>(content);

                        if (dataTop.Value.Count > 0)
                        {
                            var model = dataTop.Value[0];
                            utilities.m_location = model.location;
                            utilities.m_model = model.model;
                            isValid = true;
                            return isValid;
                        }
                        else
                        {
                            //item not found
                            return false;
                        }
                    }
                    else
                    {
                        return isValid;
                    }
                }

            }
            catch (Exception ex)
            {

                // Connection or parsing errors are shown in an alert and reported as false, which
                // sends processItem toward its unknown-item path.
                await DisplayAlert("Item - Error Connection", ex.Message, "OK");
                return false;
            }

        }

        /// <summary>
        /// Reads the transaction history to find where the item was last counted and returns true
        /// when a row exists.
        /// </summary>
        private async Task<bool> validate_item_transactions (string _item) {

            utilities.m_location = "";
            utilities.m_model = "";

            bool isValid = false;

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            try
            {
                string baseurl = await utilities.getBaseAPIURL();
                string url = baseurl + utilities.API_TRANSACTIONS;
                // Only rows with flagfile 'N' are read, newest datein first, so Value[0] holds the
                // most recent location.
                url = url + "?$filter=barcode%20eq%20'" + odataLiteral(_item) + "'%20and%20company%20eq%20'" + odataLiteral(App.UserContainer.company) + "'%20and%20flagfile%20eq%20'N'&$orderby=datein desc";

                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        ODataResponse<BELVARIA_API.Models.transaction> dataTop = JsonConvert.DeserializeObject<ODataResponse<BELVARIA_API.Models.transaction>>(content);

                        if (dataTop.Value.Count > 0)
                        {
                            var model = dataTop.Value[0];
                            utilities.m_location = model.location;
                            // Transactions have no model, so m_model is left empty after a history
                            // match.
                            utilities.m_model = ""; //model doesn't exist in transaction.
                            isValid = true;
                            return isValid;
                        }
                        else
                        {
                            //item not found
                            return false;
                        }
                    }
                    else
                    {
                        return isValid;
                    }
                }

            }
            catch (Exception ex)
            {

                await DisplayAlert("Item - Error Connection", ex.Message, "OK");
                return false;
            }

        }

        /// <summary>
        /// Runs the same query as validate_item but clears nothing first. On a match it overwrites
        /// m_location and m_model; with no match they keep their earlier values.
        /// </summary>
        private async Task<bool> exist_counting(string _item) {

            bool isValid = false;

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            try
            {
                string baseurl = await utilities.getBaseAPIURL();
                string url = baseurl + utilities.API_WDSKTCITEMS;
                url = url + "?$filter=barcode%20eq%20'" + odataLiteral(_item) + "'%20and%20company%20eq%20'" + odataLiteral(App.UserContainer.company) + "'";

                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        ODataResponse<BELVARIA_API.Models.WDSKTCITEM> dataTop = JsonConvert.DeserializeObject<ODataResponse<BELVARIA_API.Models.WDSKTCITEM>>(content);

                        if (dataTop.Value.Count > 0)
                        {
                            var model = dataTop.Value[0];
                            utilities.m_location = model.location;
                            utilities.m_model = model.model;

                            isValid = true;
                            return isValid;
                        }
                        else
                        {
                            //item not found
                            return false;
                        }
                    }
                    else
                    {
                        return isValid;
                    }
                }

            }
            catch (Exception ex)
            {

                await DisplayAlert("Item - Error Connection", ex.Message, "OK");
                return false;
            }

        }


        /// <summary>
        /// Saves the current badge, zone, item, serial and description as one transaction, reading
        /// everything from the entries rather than from parameters.
        /// </summary>
        private async Task<string> insert_counting() {

            lbl_Message.Text = "";
            lbl_Message2.Text = "";

            try
            {
                //Validate Serial
                if (txt_Serial.Text.Trim().Length > 20)
                {
                    lbl_Message.Text = "Invalid. Serial must be less than 21 characters.";

                    txt_Serial.Focus();

                    return "";
                }
                //Validate Description
                if (txt_Description.Text.Trim().Length > 120)
                {
                    lbl_Message.Text = "Invalid. Description must be less than 121 characters.";

                    txt_Description.Focus();

                    return "";
                }

                //Validate if item already exists 
                string itemCheck = txt_Item.Text.Trim();
                // A duplicate only changes the message shown in both labels; the save continues.
                if ( await exist_counting (itemCheck))
                {
                    lbl_Message.Text = "Item Duplicate. Process continuing."; //not technically an error
                    lbl_Message2.Text = lbl_Message.Text;
                }

                if (txt_Item.Text.Trim() == "") {

                    await DisplayAlert ("Possible Error - Empty Barcode", "Item Barcode is blank. Re-scan your Item. We are trying to track down an issue with the app. If this issue continues please contact support.", "OK");
                }

                // flagfile "N" is the value validate_item_transactions filters on, so this row
                // becomes the item's latest location for the next lookup.
                var fields = new BELVARIA_API.Models.transaction
                {
                    action = "CI", //Counting-In
                    badge = txt_Badge.Text.Trim(),
                    datein = DateTime.Now,
                    location = txt_Zone.Text.Trim().ToUpper(),
                    barcode = txt_Item.Text.Trim(),
                    sn = txt_Serial.Text.Trim(),
                    description = txt_Description.Text.Trim(),
                    flagfile = "N",
                    flagscanbadge = utilities.m_flagscanbadge,
                    flagscanloc = utilities.m_flagscanloc,
                    flagscanitem = utilities.m_flagscanitem,
                    company = App.UserContainer.company,
                    division = ""

                };

                // The returned text is shown in lbl_Message whether the save worked or not.
                var isSavedOnline = await utilities.save_api_item(utilities.API_TRANSACTIONS, fields, true);

                lbl_Message.Text = isSavedOnline;
                // Success means the returned text has no "error" in any case. The item step is
                // cleared for the next item, while badge and zone stay locked.
                if (isSavedOnline.ToLower().Contains("error") == false) {


                    // m_model here holds whatever the last lookup left in it, from exist_counting
                    // when it found the item.
                    lbl_Message2.Text = "Last Item " + itemCheck + " - " + utilities.m_model;
                    txt_Serial.Text = "";
                    txt_Description.Text = "";

                    txt_Serial.IsVisible = false;
                    txt_Description.IsVisible = false;
                    txt_Item.IsEnabled = true;
                    txt_Item.Text = "";
                    btn_ItemScan.IsEnabled = true;
                    btn_SubmitNew.IsVisible = false;
                    // The item scan flag goes back to "N" so the next item starts unflagged.
                    utilities.m_flagscanitem = "N";
                    txt_Item.Focus ();

                }

            }
            catch (Exception ex)
            {
                // Exceptions are shown in an alert and the spinner is hidden, without clearing the
                // entries.
                await DisplayAlert("Insert table transaction - Error Connection", ex.Message, "OK");

                showLoading (false);
            }



            return "";
        }

        /// <summary>
        /// Saves a new item once serial and description have been filled in, with the loading state
        /// wrapped around the save.
        /// </summary>
        protected async void btn_SubmitNewClicked(object sender, EventArgs args)
        {

            showLoading(true);

            await insert_counting();

            showLoading(false);
        }


    }
}
