/*
 * Runs a two-step inquiry screen: a six-character badge is entered or scanned and validated, which
 * locks the badge field and unlocks the item field. An item barcode is then looked up first in the
 * item list API and, if that returns false, among transactions whose flagfile is 'N', and the
 * first match fills the detail labels. Whenever a lookup gets any HTTP response, an "II"
 * transaction is posted with the badge, barcode, description and scan flags. The labels act as
 * shared state: the lookups write them and insert_inquiry reads them back, while the utilities
 * scan flags are set by processBadge and processItem and cleared by resetPage.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using BELVARIA_API.Models;
using ModernHttpClient;
using Xamarin.Forms.Xaml;

namespace Xamarin_Layouts
{
    public partial class InquiryPage : ContentPage
    {
        public InquiryPage()
        {
            InitializeComponent();            
        }
        /// <summary>
        /// The test-mode check runs and is awaited before focus moves to the badge field, so the
        /// badge field gets focus only after that check finishes.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await utilities.checkIsTestMode(lbl_Message);
           
            txt_Badge.Focus();

        }
        /// <summary>
        /// Puts the page back into badge-entry state: the badge field is open, the item field is
        /// locked, all values are blank, the captions use the item-list layout and both scan flags
        /// are "N".
        /// </summary>
        void resetPage()
        {
            txt_Badge.IsEnabled = true;
            btn_BadgeScan.IsEnabled = true;
            txt_Item.IsEnabled = false;
            btn_ItemScan.IsEnabled = false;

            lbl_Item.Text = "";            
            lbl_Location.Text = "";
            lbl_Mach.Text = "";
            lbl_Make.Text = "";
            lbl_Model.Text = "";
            lbl_Price.Text = "";
            lbl_Serial.Text = "";
            txt_Badge.Text = "";
            txt_Item.Text = "";
            
            lbl_Message2.Text = "";

            setupLabelsWDSKTCITEMS();

            utilities.m_flagscanbadge = "N";
            utilities.m_flagscanitem = "N";

            txt_Badge.Focus();
        }
        /// <summary>
        /// These captions also act as a marker, because insert_inquiry checks whether lblMake reads
        /// "Desc" to choose how it builds the description.
        /// </summary>
        void setupLabelsWDSKTCITEMS()
        {
            lblMake.Text = "Make";
            lblModel.Text = "Model";
            lblMach.Text = "MachID";
            lblPrice.Text = "Price";
        }
        /// <summary>
        /// The Model, MachID and Price captions are blanked because a transaction match fills only
        /// the description, serial and location.
        /// </summary>
        void setupLabelsTransactions()
        {            
            lblMake.Text = "Desc";
            lblModel.Text = "";
            lblMach.Text = "";
            lblPrice.Text = "";
        }

        /// <summary>
        /// Only a toolbar item whose Text is exactly "refresh" resets the page, and any other item
        /// is ignored.
        /// </summary>
        protected void OnToolbarItemClicked(object sender, EventArgs args)
        {
            ToolbarItem toolbarItem = (ToolbarItem)sender;
            if (toolbarItem.Text == "refresh")
            {                
                resetPage();
            }
        }
        /// <summary>
        /// Both entries share this handler, which tells them apart by reference. Passing false
        /// means typed values are recorded with scan flag "N".
        /// </summary>
        protected async void OnEntryCompleted(object sender, EventArgs args)
        {
            Entry txt = (Entry)sender;
            if (txt==txt_Badge)
            {
                await processBadge(txt.Text.Trim(),false);
            }
            if (txt == txt_Item)
            {
                await processItem(txt.Text.Trim(),false);
            }
        }
        
        /// <summary>
        /// Always returns an empty string, and the result is shown only through the labels and
        /// field states. The scan flag is reset first so that a typed badge entered after a scanned
        /// one is not marked as scanned.
        /// </summary>
        public async Task<string> processBadge(string _badge, bool _isScan)
        {
            int length = 6;
            utilities.m_flagscanbadge = "N";

            lbl_Message.Text = "";
            lbl_Message2.Text = "";
            // The length must be exactly 6, so "12345" and "1234567" both fail with "Invalid.
            // Badge needs to be 6 characters."
            if (_badge == "" || _badge.Length!=length)
            {
                lbl_Message.Text = "Invalid. Badge needs to be " + length.ToString() + " characters.";
                txt_Badge.Text = "";
                txt_Badge.Focus();
                return "";
            }                        
            // Only a validated badge unlocks the item field, so no item lookup can happen without
            // a badge. A rejected badge is cleared for re-entry.
            if (await utilities.validate_badge(_badge, lbl_Message))
            {                
                txt_Badge.Text = _badge;
                txt_Badge.IsEnabled = false;
                btn_BadgeScan.IsEnabled = false;
                txt_Item.IsEnabled = true;
                btn_ItemScan.IsEnabled = true;
                txt_Item.Focus();                

                // The scan flag becomes "Y" only after validation succeeds, so a scanned badge
                // that fails validation is never recorded as scanned.
                if (_isScan)
                {
                    utilities.m_flagscanbadge = "Y";
                }
            }
            else 
            {
                txt_Badge.Text = "";
                txt_Badge.Focus();
            }
            return "";
        }

        /// <summary>
        /// A blank item is rejected, and so is an item longer than 14 characters: a 14-character
        /// barcode passes and a 15-character one fails. The scan flag is set before the lookup so
        /// insert_inquiry records it.
        /// </summary>
        public async Task<string> processItem(string _item, bool _isScan)
        {
           
            utilities.m_flagscanitem = "N";

            lbl_Message.Text = "";
            lbl_Message2.Text = "";
            if (_item == "")
            {
                lbl_Message.Text = "Invalid. Item cannot be blank.";
                txt_Item.Text = "";
                txt_Item.Focus();
                return "";
            }
            if (_item.Length > 14)
            {
                lbl_Message.Text = "Invalid. Item length must be less than 15 characters.";
                txt_Item.Text = "";
                txt_Item.Focus();
                return "";
            }
            
            if (_isScan)
            {
                utilities.m_flagscanitem = "Y";
            }

            // The item list is tried first, and open transactions only when that returns false,
            // which includes a connection error. The inquiry is recorded only when a lookup got a
            // response, which sets lbl_Item to this item.
            lbl_Item.Text = "";
            if (! await validate_item(_item))
            {
                await validate_item_transactions(_item);
            }
            if (lbl_Item.Text != "")
            {
                await insert_inquiry();
            }

            // The item field is cleared and refocused after every attempt while the badge stays
            // locked, so several items can be inquired under one badge.
            txt_Item.Text = "";
            txt_Item.Focus();

            return "";
        }
        /// <summary>
        /// The button's CommandParameter picks the scan kind. Any value other than m_BADGE or
        /// m_ITEM does nothing.
        /// </summary>
        protected async void scan_Clicked(object sender, EventArgs args)
        {
            Button btn = (Button)sender;
            string scanType = btn.CommandParameter.ToString();
            if (scanType == utilities.m_BADGE)
            {
                await utilities.goScan(utilities.m_BADGE, true);
            }
            if (scanType == utilities.m_ITEM)
            {
                await utilities.goScan(utilities.m_ITEM, true);
            }                       
        }

        /// <summary>
        /// Returns true only when the filtered query returns at least one row, and only the first
        /// row is used.
        /// </summary>
        private async Task<bool> validate_item(string _item)
        {

            bool isValid = false;
            lbl_Message.Text = "";
            lbl_Message2.Text = "";
            try
            {

                string url = await utilities.getBaseAPIURL() +   utilities.API_WDSKTCITEMS ;
                // Single quotes are doubled for the OData string literal and then percent-encoded,
                // so O'Neil becomes O''Neil and then O%27%27Neil inside the filter.
                url = url + "?$filter=barcode%20eq%20'"+ Uri.EscapeDataString(_item.Replace("'", "''")) + "'%20and%20company%20eq%20'"+ App.UserContainer.company +"'";

                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    // Set once a response arrives, even a failed one, because insert_inquiry takes
                    // the barcode from this label. If the request throws, the label stays blank.
                    lbl_Item.Text = _item;
                    
                    // An error status is handled the same way as an empty result: the details are
                    // cleared and "Item does not exist." is shown.
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        ODataResponse<WDSKTCITEM> items = JsonConvert.DeserializeObject<ODataResponse<WDSKTCITEM>>(content);

                        if (items.Value.Count > 0)
                        {
                            WDSKTCITEM item = items.Value[0];

                            setupLabelsWDSKTCITEMS();

                            lbl_Make.Text = item.make ;
                            lbl_Model.Text = item.model ;
                            lbl_Serial.Text = item.sn ;
                            lbl_Mach.Text =  item.machid;
                            lbl_Location.Text = item.location;
                            lbl_Price.Text = item.price;
                           
                            lbl_Message2.Text = "";
                            lbl_Message.Text = "";
                            isValid = true;
                            return isValid;
                        }
                        else
                        {
                            doesNotExist(); 
                            return false ;
                        }
                    }
                    else
                    {
                        doesNotExist();
                        return isValid;
                    }
                 
                }
            }
            catch (Exception ex)
            {
                // A thrown request shows an alert and returns false, so processItem goes on to
                // query transactions as well.
                await DisplayAlert("Item - Error Connection", ex.Message, "OK");
                return false;
            }
        }

        /// <summary>
        /// Uses the same flow as validate_item against the transactions API, limited to rows whose
        /// flagfile is 'N'.
        /// </summary>
        private async Task<bool> validate_item_transactions(string _item)
        {

            bool isValid = false;
            lbl_Message.Text = "";
            lbl_Message2.Text = "";
            try
            {

                string url = await utilities.getBaseAPIURL() + utilities.API_TRANSACTIONS;
                url = url + "?$filter=barcode%20eq%20'" + Uri.EscapeDataString(_item.Replace("'", "''")) + "'%20and%20company%20eq%20'" + App.UserContainer.company + "'%20and%20flagfile%20eq%20'N'";

                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    lbl_Item.Text = _item;

                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        ODataResponse<transaction> items = JsonConvert.DeserializeObject<ODataResponse<transaction>>(content);

                        if (items.Value.Count > 0)
                        {
                            transaction item = items.Value[0];

                            // This clears every detail label first, so Model, MachID and Price
                            // stay blank. The not-found message it sets is removed on the next
                            // line.
                            doesNotExist();
                            lbl_Message.Text = "";

                            setupLabelsTransactions();

                            lbl_Make.Text = item.description;                            
                            lbl_Serial.Text = item.sn;
                            lbl_Location.Text = item.location;                           
                                                      

                            lbl_Message2.Text = "";
                            lbl_Message.Text = "";
                            isValid = true;
                            return isValid;
                        }
                        else
                        {
                            // If this lookup also fails, "Item does not exist." stays in
                            // lbl_Message, and insert_inquiry keeps that text instead of replacing
                            // it with the save result.
                            doesNotExist();
                            return false;
                        }
                    }
                    else
                    {
                        doesNotExist();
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
        /// Leaves lbl_Item untouched, so an inquiry is still posted for a barcode that was not
        /// found. The message text must match the comparison in insert_inquiry.
        /// </summary>
        private void doesNotExist()
        {
            lbl_Make.Text = ""; 
            lbl_Model.Text = ""; 
            lbl_Serial.Text = "";
            lbl_Mach.Text = "";
            lbl_Location.Text = ""; 
            lbl_Price.Text = "";            

            lbl_Message.Text = "Item does not exist.";
        }
        /// <summary>
        /// Always returns an empty string, and any exception is only shown in an alert.
        /// </summary>
        private async Task<string> insert_inquiry()
        {
            try
            {

                // With Make "HP", Model "M402" and Mach "A7" this gives "HP-M402-A7". When nothing
                // was found all three are blank, which gives "--".
                string desc = lbl_Make.Text.Trim() + "-" + lbl_Model.Text.Trim() + "-" + lbl_Mach.Text.Trim();

                // In the transaction layout the Model and Mach labels are blank, so only the
                // description is used.
                if (lblMake.Text == "Desc")
                {
                    desc = lbl_Make.Text.Trim();
                }
                // A blank barcode triggers a warning, but the transaction is still posted after
                // it.
                if (lbl_Item.Text.Trim() == "")
                {
                    await DisplayAlert("Possible Error - Empty Barcode", "Item Barcode is blank. Re-scan your Item. We are trying to track down an issue with the app. If this issue continues please contact support.", "OK");
                }

                    // datein uses the device's local time. flagscanloc is always "N" and division
                    // is always blank because this page has no location step.
                    transaction item = new transaction
                {
                    action = "II",
                    badge = txt_Badge.Text.Trim(),
                    datein = DateTime.Now,
                    location = lbl_Location.Text,
                    barcode = lbl_Item.Text.Trim(),
                    sn = lbl_Serial.Text,
                    description = desc,
                    flagfile = "N",
                    flagscanbadge = utilities.m_flagscanbadge,
                    flagscanloc = "N",
                    flagscanitem = utilities.m_flagscanitem,
                    company = App.UserContainer.company,
                    division = ""
                };
                string content = await utilities.save_api_item(utilities.API_TRANSACTIONS, item,true);
                // The save result replaces the message only when the item was found, so a
                // not-found notice is not overwritten.
                if (lbl_Message.Text != "Item does not exist.")
                {
                    lbl_Message.Text = content;
                }  
            }
            catch (Exception ex)
            {
                await DisplayAlert("Insert table transaction - Error Connection", ex.Message, "OK");                
            }
            return "";
        }
        


    }


}
