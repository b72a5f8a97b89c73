/*
 * Home screen that gates navigation on App.IsUserLoggedIn: each time it appears it either hides
 * the login button and greets the user, or pushes a LoginPage. Feature buttons push their pages
 * onto the master-detail page's Detail stack, or redirect to login when no user is logged in.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin_Layouts
{
    public partial class HomePage : ContentPage
    {

        public HomePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning from LoginPage re-checks the login state.
            setLogin();

        }


        public void setLogin()
        {
            if
                (App.IsUserLoggedIn)
            {
                btn_Login.IsVisible = false;

                // The greeting is set only when UserContainer exists; otherwise the label keeps
                // its previous text.
                if (App.UserContainer != null)
                {
                    lbl_User.Text = "Welcome, " + App.UserContainer.logon;
                }

            }
            else
            {
                // The handler ignores sender and args, so null is passed for both.
                btn_LoginClick(null, null);
            }

        }


        protected void btn_LoginClick(object sender, System.EventArgs args)
        {
            var mainpage = utilities.getMainNavPage();

            mainpage.Detail.Navigation.PushAsync(new LoginPage());
            // Closes the flyout menu and mirrors that state in App.MenuIsPresented.
            mainpage.IsPresented = false;

            App.MenuIsPresented = false;
        }


        protected void btn_CountingClick(object sender, System.EventArgs args)
        {
            if
                (App.IsUserLoggedIn)
            {
                var mainpage = utilities.getMainNavPage();

                mainpage.Detail.Navigation.PushAsync(new CountingPage());
            }
            else
            {
                btn_LoginClick(null, null);
            }

            
        }

        protected void btn_InquiryClick(object sender, System.EventArgs args)
        {
            if
                (App.IsUserLoggedIn)
            {
                var mainpage = utilities.getMainNavPage();

                mainpage.Detail.Navigation.PushAsync(new InquiryPage());
                mainpage.IsPresented = false;

                App.MenuIsPresented = false;
            }
            else
            {
                btn_LoginClick(null, null);
            }
            
        }



        public static MasterDetailPage getMainNavPage()
        {
            // Returns null when the main page is not a MasterDetailPage.
            return (Xamarin.Forms.Application.Current as App).MainPage as MasterDetailPage;
        }


    }
}
