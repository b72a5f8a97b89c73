/*
 * Logs a user in: it looks the logon up through the web API, compares the entered password with
 * the returned record and, on a match, stores the user in App state and saved properties before
 * replacing the main page. While this page is shown, the root page's gesture is turned off for
 * users who are not logged in, and it is turned back on when the page disappears. The click
 * handler turns the busy indicator on first and turns it off again on every path out.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing;
using ZXing.Common;
using ZXing.Mobile;

using Newtonsoft.Json;
using BELVARIA_API.Models;

namespace Xamarin_Layouts
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
        public Grid MainGrid
        {
            get { return g_Login; }
            set { g_Login = value; }
        }

        public LoginPage (String _date)
		{
			InitializeComponent ();
		}

        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Gestures are only turned off before login, but OnDisappearing turns them back on
            // whatever the login state.
            if (!App.IsUserLoggedIn)
                (Application.Current.MainPage as RootPage).IsGestureEnabled = false;
            await utilities.checkIsTestMode(lbl_Message);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (Application.Current.MainPage as RootPage).IsGestureEnabled = true;
        }

        protected void btn_CancelClicked(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// Disabling the button while the spinner runs stops a second request from starting before
        /// the first one finishes.
        /// </summary>
        private void showLoading(Boolean _isShow)
        {
            ai_Loading.IsRunning = _isShow;
            ai_Loading.IsVisible = _isShow;
            btn_Login.IsEnabled = !_isShow;
        }

        protected async void btn_LoginClicked(object sender, EventArgs args)
        {
            lbl_Message.Text = "";
            showLoading(true);
            try
            {
                if (String.IsNullOrEmpty(txt_User.Text))
                {
                    lbl_Message.Text = "Please enter a Username.";
                    txt_User.Focus();
                    showLoading(false);
                    return;
                }
                String _query_by_logon = await utilities.getBaseAPIURL() + utilities.API_USERS;
                // The logon is trimmed, and its single quotes are doubled before escaping so the
                // name stays inside the quoted key; for example, o'neil becomes o''neil.
                _query_by_logon = _query_by_logon + "('" + Uri.EscapeDataString(txt_User.Text.Trim().Replace("'", "''")) + "')";

                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(_query_by_logon));
                    if (response.IsSuccessStatusCode)
                    {
                        BELVARIA_API.Models.user user = JsonConvert.DeserializeObject<BELVARIA_API.Models.user>(await response.Content.ReadAsStringAsync());

                        if (txt_Password.Text.Trim() != user.pass.Trim()){
                            lbl_Message.Text = "Password incorrect.";
                            txt_Password.Text = "";
                            txt_Password.Focus();
                            showLoading(false);
                        }
                        else
                        {
                            App.IsUserLoggedIn = true;
                            App.UserContainer = user;
                            txt_Password.Text = "";
                            txt_User.Text = "";
                            btn_Login.IsEnabled = false;

                            // Save Settings
                            Application.Current.Properties[utilities.m_USER_LOGON] = user.logon;
                            Application.Current.Properties[utilities.m_USER_COMPANY] = user.company;
                            Application.Current.Properties[utilities.m_USER_DIVISION] = user.division;
                            await Application.Current.SavePropertiesAsync();

                            // Setting MainPage to a new root with a menu and a navigation-wrapped
                            // home page replaces this login page.
                            var _NP = new NavigationPage(new HomePage());
                            var _Root = new RootPage { Master = new MenuPage(), Detail = _NP };
                            Application.Current.MainPage = _Root;
                        }
                    }
                    else
                    {
                        // On a status that is not a success, both fields are cleared and the
                        // server's reason phrase is shown.
                        lbl_Message.Text = "Error: " + response.ReasonPhrase;
                        txt_User.Text = "";
                        txt_Password.Text = "";
                        txt_User.Focus();
                        showLoading(false);
                    }
                }
            }
            catch(Exception ex)
            {
                // This catches connection failures as well as errors thrown while reading or
                // deserializing the response, and shows the exception message.
                await DisplayAlert("Login - Error Connection", ex.Message, "OK");
                showLoading(false);
            }
            showLoading(false);
        }
    }
}
