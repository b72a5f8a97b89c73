using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BELVARIA_API.Models;
using Xamarin.Forms;
using Xamarin_Layouts;
using ZXing.Mobile;

/// <summary>
/// Shape of an OData collection reply. The matching rows arrive in its "value" array, which
/// Json.NET maps to Value regardless of case.
/// </summary>
internal class ODataResponse<T>
{
    public System.Collections.Generic.List<T> Value { get; set; }
}

/// <summary>
/// Misc utilities used throughout this Xamarin app
/// </summary>
public class utilities
{
    // These are the name of the controllers used in the Web API
    public static string API_ACTDESCS = "actdescs";
    public static string API_USERS = "users";
    public static string API_WDSKTCITEMS = "WDSKTCITEMs";
    public static string API_LOCATIONS = "locations";
    public static string API_TRANSACTIONS = "transactions";

    /// <summary>
    /// Base URL for every call. It ends with "/", so callers must append a path without a leading
    /// slash, e.g. base + "locations/00008". Test mode is read on each call, so a change in
    /// Settings applies to the next request.
    /// </summary>
    public static async Task<string> getBaseAPIURL()
    {
        string m_baseUrl;

        // Test mode - use alt Web API site (configured in IIS i.e production mode - used for testing) and TEST company
        if (await checkIsTestMode(null))
        {
            m_baseUrl = "https://staging.inventory-host.example/api/wds_api/";
        }
        // Use prod Web API site (on hard drive - debug mode) and PROD company
        else
        {
            m_baseUrl = "https://api.inventory-host.example:465/wds_api/";
        }

        // WDS_API_HOST (e.g. http://127.0.0.1:5080) takes the place of the sites' scheme, host and port
        string m_host = Environment.GetEnvironmentVariable("WDS_API_HOST");
        if (!String.IsNullOrEmpty(m_host))
        {
            m_baseUrl = m_host.TrimEnd('/') + new Uri(m_baseUrl).AbsolutePath;
        }

        return m_baseUrl;
    }

    /// <summary>
    /// Scan type keys that goScan compares to choose badge, zone or item handling. The other m_
    /// keys name entries in Application.Current.Properties.
    /// </summary>
    public static string m_BADGE = "badge";
    public static string m_ZONE = "zone";
    public static string m_ITEM = "item";
    public static string m_IS_TEST_MODE = "settingIsTestMode";
    public static string m_USER_LOGON = "settingUserLogon";
    public static string m_USER_COMPANY = "settingUserCompany";
    public static string m_USER_DIVISION = "settingUserDivision";

    // preface this char to code scanned (this is how we tell the weird gun to use numpad/enter mode so we can read the code
    // with a Xamarin app. Only alphanum, number and select few special chars are valid (hence the use of a > sign which
    // would not be expected in proper codes
    public static string m_SCAN_PREFIX = ">";

    // Counting Page Global Vars (declared here using static for better compatibility)
    public static string m_flagscanbadge = "N";
    public static string m_flagscanloc = "N";
    public static string m_flagscanitem = "N";
    /// <summary>
    /// Static, so every page reads and changes the same copy.
    /// </summary>
    public static string m_location = "";
    public static string m_model = "";

    // play single beep to indicate success
    public static int m_DURATION_SINGLE = 160;
    public static double m_FREQUENCY_SINGLE = 880; // A5
    // play double beep for exceptions
    public static int m_DURATION_DOUBLE = 110;
    public static double m_FREQUENCY_DOUBLE = 523.25; // C5
    // play buzz/beep for errors
    public static int m_DURATION_ERROR = 500;
    public static double m_FREQUENCY_ERROR = 65.4;// C2

    public static void playSoundError()
    {
        // play buzz/beep for errors
        SoundPlayer.PlaySound(m_FREQUENCY_ERROR, m_DURATION_ERROR);
    }

    public static void playSoundSingle()
    {
        // play beep to indicate success
        SoundPlayer.PlaySound(m_FREQUENCY_SINGLE, m_DURATION_SINGLE);
    }

    public static void playSoundDouble()
    {
        // play double beep to indicate success - used to signal exceptions
        SoundPlayer.PlaySound(m_FREQUENCY_DOUBLE, m_DURATION_DOUBLE);
        // Blocks the calling thread for 200 ms so the two beeps sound as two.
        Task.Delay(200).Wait();
        SoundPlayer.PlaySound(m_FREQUENCY_DOUBLE, m_DURATION_DOUBLE);
    }

    /// <summary>
    /// Post data to Web API
    /// id on url signifies this is an edit
    /// object is to post data to Web API in Json format
    /// isNew param indicates if it's a new record (Post) or existing (Put)
    /// The scaffolded MVC CRUD Controllers were used to implement this
    /// </summary>
    public async static Task<string> save_api_item(string _postParams, Object _postObject, bool _isNew = false)
    {
        // Never throws. Any failure, including a non-2xx status raised by EnsureSuccessStatusCode,
        // comes back as text starting "ERROR: ", which callers must check for.
        try
        {
            // A new client for each call, disposed when the block ends.
            using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                // serialize Object into json and add to content to pass over the wire to the Web API
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(_postObject);
                StringContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // _postParams is the controller path plus any id, e.g. "locations/00008" for an
                // update.
                string url = await getBaseAPIURL() + _postParams;

                HttpResponseMessage response = null;

                // if this is a new record post (insert) otherwise it's a put (update)
                if (_isNew)
                {
                    // _isNew true sends POST (insert). The default false sends PUT (update) to the
                    // same url.
                    response = await client.PostAsync(url, content);
                }
                else
                {
                    response = await client.PutAsync(url, content);
                }

                // throw an exception when not successful - e.g 400 or 500 errors
                response.EnsureSuccessStatusCode();

                // only goes here if HTTP Success codes e.g. 200s
                if (response.IsSuccessStatusCode)
                {
                    return "Item processed successfully.";
                }
                else
                {
                    return "ERROR: There was an issue processing the item.";
                }
            }
        }
        catch (Exception ex)
        {
            return "ERROR: " + ex.Message;
        }
    }//save_api_item

    /// <summary>
    /// Delete record in Web API
    /// the _postParams is generated in MVC in the Index View code - @Html.ActionLink("Delete", "Delete", 
    /// Action and ControllerNames are found in the link URL: http://localhost:52030/locations/delete/00008
    /// The scaffolded MVC CRUD Controllers were used to implement this
    /// Returned HttpResponseMessage object is found on break at runtime (generic .net class: HttpResponseMessage.cs)
    /// </summary>
    /// <returns>Success or failure</returns>
    public async static Task<string> delete_api_item(string _postParams)
    {
        // Same error contract as save_api_item. On success the response body is returned, so a
        // caller gets either that body or text starting "ERROR: ".
        try
        {
            using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                string url = await getBaseAPIURL() + _postParams;

                HttpResponseMessage response = await client.DeleteAsync(url);

                // throw an exception when not successful - e.g 400 or 500 errors
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync();
            }
        }
        catch (Exception ex)
        {
            return "ERROR: " + ex.Message;
        }
    }//delete_api_item

    public static string getDevice_Info()
    {
        try
        {
            // If no IPlatformInfo implementation is registered or any call throws, the fixed error
            // text from the catch is returned.
            string model = DependencyService.Get<IPlatformInfo>().GetModel();
            string os_version = DependencyService.Get<IPlatformInfo>().GetVersion();
            string app_version = DependencyService.Get<IPlatformInfo>().GetAppVersion();
            string app_build = DependencyService.Get<IPlatformInfo>().GetAppBuild();

            string msg = "Device Model: " + model + Environment.NewLine +
                         "Device OS: " + os_version + Environment.NewLine +
                         "App Build: " + app_build + Environment.NewLine +
                         "App Version: " + app_version + Environment.NewLine;

            return msg;
        }
        catch (Exception ex)
        {
            return "Error retrieving Device information...";
        }
    }//getDevice_Info

    /// <summary>
    /// _prefixedSKU must not be null. Every m_SCAN_PREFIX is removed, not only a leading one: "
    /// &gt;AB&gt;12 " becomes "AB12".
    /// </summary>
    public static string trimFormatScannedSKU(string _prefixedSKU)
    {
        return _prefixedSKU.Trim().Replace(m_SCAN_PREFIX, "");
    }

    public async static Task<string> goScan(string _scanType, bool _appIsScanning = true)
    {
        // Opens a full-screen scanner for Code 39 barcodes. The result handler below hands the
        // scanned value to the Counting or Inquiry page.
        var options = new MobileBarcodeScanningOptions();
        // fullscreen default overlay setup
        options.AutoRotate = false; // Indicates whether the user can rotate the page (Off by default)
        options.TryHarder = true;// Indicates whether to try harder to find barcodes(On by default)
        options.UseNativeScanning = true;
        // restrict to just code 39
        var formats = new List<ZXing.BarcodeFormat>();
        formats.Add(ZXing.BarcodeFormat.CODE_39);
        options.PossibleFormats = formats;

        // Stays "***" unless a result has been stored before the method returns.
        string retBarCode = "***";

        var doc = new ZXing.Net.Mobile.Forms.ZXingDefaultOverlay { ShowFlashButton = true, AutomationId = "zxingDefaultOverlay" };

        // CANCEL button
        var cancelBtn = new Button
        {
            Text = "Cancel",
            TextColor = Color.White,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Start
        };

        // add cancel button on top of the default overlay
        doc.Children.Add(cancelBtn);

        var scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(options, doc);

        // Cancel stops scanning and closes the scanner without calling any page handler.
        cancelBtn.Clicked += (sender, e) =>
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                scanPage.IsScanning = false;
                scanPage.IsAnalyzing = false;
                await getMainNavPage().Detail.Navigation.PopModalAsync();
            });
        };

        // Flash toggle
        doc.FlashButtonClicked += delegate
        {
            scanPage.ToggleTorch();
        };

        // e.g. _scanType "zone" gives the title "* SCAN ZONE *".
        scanPage.Title = "* SCAN " + _scanType.ToUpper() + " *";

        // enable torch
        scanPage.HasTorch = true;
        scanPage.DefaultOverlayShowFlashButton = true;

        // Subscribe to the scanner's scan result event and pass the result to the current page

        scanPage.OnScanResult += (result) =>
        {
            // Stop scanning at once so later frames raise no further results.
            scanPage.IsScanning = false;
            scanPage.IsAnalyzing = false;

            // Pop the page and show the result
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The captured flag is cleared on the first result. Only one result per scanner
                // page is processed, even if the event fires again.
                if (_appIsScanning)
                {
                    _appIsScanning = false;

                    retBarCode = result.Text;

                    MasterDetailPage md = getMainNavPage();

                    // Close the scanner first, so NavigationStack again shows the page that opened
                    // it.
                    await md.Detail.Navigation.PopModalAsync();

                    // If we are on "Count" page and we captured a card swipe - set the badge property in the form
                    // or the zone or set the item to add if we are in count item. Also verify the item being scanned exists
                    // in the default zone on the Counting page
                    if (md.Detail.Navigation.NavigationStack[1] != null)
                    {
                        // Index 0 is the login or home page set in App. Index 1 is the page pushed
                        // on top of it, identified here by Title.
                        if (md.Detail.Navigation.NavigationStack[1].Title == "Counting")
                        {
                            CountingPage cp = md.Detail.Navigation.NavigationStack[1] as CountingPage; // retrieve current Page object

                            if (_scanType == m_BADGE)
                            {
                                await cp.processBadge(retBarCode, true);
                            }
                            if (_scanType == m_ZONE)
                            {
                                await cp.processZone(retBarCode, true);
                            }
                            if (_scanType == m_ITEM)
                            {
                                // this is a scanned item from an NF press 1. now process normal way
                                await cp.processItem(retBarCode, true, true);
                            }
                        }
                        // The Inquiry page handles only badge and item scans. A zone scan here is
                        // dropped.
                        if (md.Detail.Navigation.NavigationStack[1].Title == "Inquiry")
                        {
                            InquiryPage cp = md.Detail.Navigation.NavigationStack[1] as InquiryPage; // retrieve current Page object

                            if (_scanType == m_BADGE)
                            {
                                await cp.processBadge(retBarCode, true);
                            }
                            if (_scanType == m_ITEM)
                            {
                                // this is a scanned item from an NF press 1. now process normal way
                                await cp.processItem(retBarCode, true);
                            }
                        }
                    }
                }
            });
        };

        // Completes once the scanner page is shown, not when a code is read.
        await getMainNavPage().Detail.Navigation.PushModalAsync(scanPage);

        return retBarCode;
    }//goScan

    public async static Task<bool> validate_badge(string _badge, Label _lbl)
    {
        return true;
    }

    /// <summary>
    /// True only if the service holds at least one location with this zone code for the user's
    /// company. Returns false when there is no match, on an HTTP error (the reason is written to
    /// _lbl, which must then be non-null) and on an exception (an alert is shown).
    /// </summary>
    public async static Task<bool> validate_zone(string _zone, Label _lbl)
    {
        Boolean isValid = false;

        try
        {
            var url = await getBaseAPIURL() + API_LOCATIONS;
            // escape quotes and encode the values before placing them into the OData filter
            string zoneValue = Uri.EscapeDataString((_zone ?? "").Replace("'", "''"));
            string companyValue = Uri.EscapeDataString((App.UserContainer.company ?? "").Replace("'", "''"));
            // Gives ?$filter=location1 eq 'Z1' and company eq 'C1', with spaces sent as %20.
            url = url + "?$filter=location1%20eq%20" + "\'" + zoneValue + "\'%20and%20company%20eq%20" + "\'" + companyValue + "\'";

            using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                HttpResponseMessage response = await client.GetAsync(new Uri(url));

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();

                    ODataResponse<BELVARIA_API.Models.location> lst = Newtonsoft.Json.JsonConvert.DeserializeObject<ODataResponse<BELVARIA_API.Models.location>>(result);

                    if (lst.Value.Count > 0)
                    {
                        isValid = true;
                        return isValid;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    _lbl.Text = "Zone Invalid. Error: " + response.ReasonPhrase;
                    return isValid;
                }
            }
        }
        catch (Exception ex)
        {
            await getMainNavPage().DisplayAlert("Zone - Error Connection", ex.Message, "OK");
            return false;
        }
    }//validate_zone

    /// <summary>
    /// Null if MainPage is not a MasterDetailPage.
    /// </summary>
    public static MasterDetailPage getMainNavPage()
    {
        return ((Xamarin.Forms.Application.Current as App).MainPage as MasterDetailPage);
    }

    /// <summary>
    /// Check Properties to see if user sets Test Mode
    /// </summary>
    public async static Task<bool> checkIsTestMode(Label _lbl)
    {
        try
        {
            bool isTestMode = false;
            // The first call stores false and saves it, so the key exists from then on.
            if (!Application.Current.Properties.ContainsKey(m_IS_TEST_MODE))
            {
                Application.Current.Properties[m_IS_TEST_MODE] = isTestMode;
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                // A stored value that is not a bool makes this cast throw, and the catch then
                // reports test mode.
                if ((bool)Application.Current.Properties[m_IS_TEST_MODE] == true)
                {
                    isTestMode = true;
                }
            }

            // The label is written only in test mode. Otherwise its text is left unchanged.
            if (_lbl != null && isTestMode == true)
            {
                _lbl.Text = "* TEST MODE. You can change this in Settings.";
            }

            return isTestMode;
        }
        catch (Exception ex)
        {
            return true;// set this to true so we won't accidentally change the PROD db!
        }
    }//checkIsTestMode

    /// <summary>
    /// Dynamic Lambda expression generator - which is used to dynamically create a
    /// Linq query (used internally by Contains.)
    /// </summary>
    /// <typeparam name="TOwner">Type of the object being filtered</typeparam>
    /// <param name="getter">Func object to execute the Where Lambda expression on</param>
    /// <param name="propertyValues">List of values to match in the Where clause (OR'd together)</param>
    public static Expression<Func<TOwner, bool>> CreateWhereInFilter<TOwner, TProperty>(Expression<Func<TOwner, TProperty>> getter, IEnumerable<TProperty> propertyValues)
    {
        // This will be used in the subsequent Lambda expression
        ParameterExpression parameter = getter.Parameters.First();

        // The equality who's body will be a sequesnce of == Expressions
        MemberExpression equalExpr = (MemberExpression)getter.Body;
        // Stays null when propertyValues is empty, and Expression.Lambda then throws. getter.Body
        // must be a field or property access, or the cast above throws.
        Expression orExpr = null;

        // Loop over the property values
        foreach (var propertyValue in propertyValues)
        {
            // Create ==
            BinaryExpression tempExpr = Expression.Equal(equalExpr, Expression.Constant(propertyValue));

            // For the initial case, replace the null with the first expression, then bodyExpr with an OR query
            orExpr = (orExpr == null) ? tempExpr : Expression.Or(orExpr, tempExpr);
        }

        // Now that we've looped all of the property values, wrap the OR'd expression in a lambda
        Expression<Func<TOwner, bool>> filter = Expression.Lambda<Func<TOwner, bool>>(orExpr, parameter);

        // e.g. getter x => x.location1 with values "A","B" gives x => (x.location1 == "A") |
        // (x.location1 == "B"). Expression.Or evaluates both sides.
        return filter;
    }//CreateWhereInFilter
}//utilities
