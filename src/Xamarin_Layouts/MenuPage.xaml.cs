/*
 * Shows a menu page bound to a new view model; each time it appears, it hides the login button and
 * greets the logged-in user by logon.
 */
using Xamarin.Forms;

namespace Xamarin_Layouts
{
  public partial class MenuPage : ContentPage
  {
    public MenuPage()
    {
      BindingContext = new MenuPageViewModel();
      InitializeComponent();
    }

    public void setLogin()
    {
            // When no user is logged in, the controls are left unchanged.
            if (App.IsUserLoggedIn)
            {
                btn_Login.IsVisible = false;
                if (App.UserContainer != null)
                {
                    lbl_User.Text = "Welcome, " + App.UserContainer.logon;
                }
            }
    }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            setLogin();
        }
    }
} 
