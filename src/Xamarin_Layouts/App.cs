using Xamarin.Forms;

namespace Xamarin_Layouts
{
    /// <summary>
    /// Same shape as the ODataResponse in utilities, declared again in this namespace.
    /// </summary>
    internal class ODataResponse<T>
    {
        public System.Collections.Generic.List<T> Value { get; set; }
    }

    public class App : Xamarin.Forms.Application
    {
        static RootPage RootPage;

        public static NavigationPage NavigationPage { get; private set; }
        public static bool IsUserLoggedIn { get; set; }
        public static BELVARIA_API.Models.user UserContainer { get; set; }

        /// <summary>
        /// Usable only after the App constructor has created RootPage. Before that, the getter
        /// throws.
        /// </summary>
        public static bool MenuIsPresented
        {
            get { return RootPage.IsPresented; }
            set { RootPage.IsPresented = value; }
        }

        public App()
        {
            // initialise the test mode setting (off by default) if it has never been set, so data goes to the
            // production database unless the user switches test mode on
            utilities.checkIsTestMode(null);


            Page rootPage = new LoginPage();


            // A saved logon skips the login page. company and division stay null if they were
            // never saved.
            if (Application.Current.Properties.ContainsKey(utilities.m_USER_LOGON))
            {
                // LOGIN - If user has Logged in already, remember and Set UserContainer - need to make sure Logon is not null
                BELVARIA_API.Models.user u = new BELVARIA_API.Models.user();
                u.logon = Application.Current.Properties[utilities.m_USER_LOGON].ToString();

                if (Application.Current.Properties.ContainsKey(utilities.m_USER_COMPANY))
                {
                    u.company = Application.Current.Properties[utilities.m_USER_COMPANY].ToString();
                }
                if (Application.Current.Properties.ContainsKey(utilities.m_USER_DIVISION))
                {
                    u.division = Application.Current.Properties[utilities.m_USER_DIVISION].ToString();
                }

                IsUserLoggedIn = true;
                App.UserContainer = u;

                rootPage = new HomePage();
            }

            // getMainNavPage().Detail.Navigation is this page's stack, so rootPage is index 0 and
            // the next pushed page is index 1.
            NavigationPage = new NavigationPage(rootPage);

            RootPage = new RootPage();
            RootPage.Master = new MenuPage();
            RootPage.Detail = NavigationPage;

            MainPage = RootPage;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
