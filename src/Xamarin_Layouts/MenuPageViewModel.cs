/*
 * Builds the side menu's commands. Each command pushes a page onto the navigation of the main
 * page's Detail and then closes the menu. Counting and Inquiry send a user who is not logged in to
 * Login instead. Logout clears the session and replaces the whole main page.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin_Layouts
{
    /// <summary>
    /// Commands of the side menu. Each closes the menu; Login, Counting and Inquiry do what the
    /// Dashboard's buttons do.
    /// </summary>
    public class MenuPageViewModel
    {
        public ICommand GoLoginCommand { get; }
        public ICommand GoCountingCommand { get; }
        public ICommand GoInquiryCommand { get; }
        public ICommand GoSettingsCommand { get; }
        public ICommand GoLogoutCommand { get; }

        public MenuPageViewModel()
        {
            GoLoginCommand = new Command(() => go(new LoginPage()));
            // The cast to Page gives both arms of the conditional one type; without it,
            // CountingPage and LoginPage have no common type to convert to.
            GoCountingCommand = new Command(() => go(App.IsUserLoggedIn ? new CountingPage() : (Page)new LoginPage()));
            GoInquiryCommand = new Command(() => go(App.IsUserLoggedIn ? new InquiryPage() : (Page)new LoginPage()));
            GoSettingsCommand = new Command(() => go(new Settings()));
            GoLogoutCommand = new Command(logout);
        }

        private void go(Page _page)
        {
            var mainpage = utilities.getMainNavPage();

            // The push is not awaited, so the menu closes while the page is still being pushed;
            // Back then returns to the page below it.
            mainpage.Detail.Navigation.PushAsync(_page);
            mainpage.IsPresented = false;
        }

        /// <summary>
        /// Forgets the user and shows Login as a first start does.
        /// </summary>
        private async void logout()
        {
            utilities.getMainNavPage().IsPresented = false;

            App.IsUserLoggedIn = false;
            App.UserContainer = null;
            Application.Current.Properties.Remove(utilities.m_USER_LOGON);
            Application.Current.Properties.Remove(utilities.m_USER_COMPANY);
            Application.Current.Properties.Remove(utilities.m_USER_DIVISION);

            // The removed keys reach storage only when SavePropertiesAsync runs, which happens
            // after the new root page with Login is already set.
            Application.Current.MainPage = new RootPage { Master = new MenuPage(), Detail = new NavigationPage(new LoginPage()) };

            await Application.Current.SavePropertiesAsync();
        }
    }
}
