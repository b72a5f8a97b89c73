/*
 * Covers Login, the Dashboard, the side menu, logout and Settings. AppOnPhone.Start disposes the
 * phone, clears App.IsUserLoggedIn and App.UserContainer, and opens a new phone on the same data
 * folder. After a restart, only what the app saved in Application.Current.Properties survives.
 * Menu commands with no tappable control are run through Phone.Run, which returns the screen
 * afterwards.
 */
using System.Linq;
using WebApi;
using Xamarin.Forms;
using Xamarin_Layouts;
using Xunit;

/// <summary>
/// Start, sign-in, Dashboard, side menu, logout and Settings.
/// </summary>
public class SessionTests
{
    [Fact]
    public void Start_shows_Login_and_after_a_sign_in_a_new_start_opens_on_the_Dashboard()
    {
        using (var app = new AppOnPhone())
        {
            Assert.StartsWith("== Login ==", app.Phone.Screen());
            app.SignIn();

            // The restart cleared the static login state, so landing on the Dashboard shows that
            // the sign-in was restored from saved properties, which also refill UserContainer.
            string screen = app.Start();

            Assert.StartsWith("== Dashboard ==", screen);
            Assert.Contains("Welcome, jsmith", screen);
            Assert.Equal("ACME", App.UserContainer.company);
            Assert.Equal("EAST", App.UserContainer.division);
        }
    }

    [Fact]
    public void Sign_in_with_the_right_password_saves_the_user_and_shows_the_Dashboard()
    {
        using (var app = new AppOnPhone())
        {
            string screen = app.SignIn("mlopez", "scan456");

            Assert.StartsWith("== Dashboard ==", screen);
            Assert.Contains("Welcome, mlopez", screen);
            Assert.True(App.IsUserLoggedIn);
            // Logon, company and division are stored under utilities' property keys, the state
            // that a later start restores.
            Assert.Equal("mlopez", Application.Current.Properties[utilities.m_USER_LOGON]);
            Assert.Equal("GLOBEX", Application.Current.Properties[utilities.m_USER_COMPANY]);
            Assert.Equal("WEST", Application.Current.Properties[utilities.m_USER_DIVISION]);
        }
    }

    [Fact]
    public void Sign_in_errors_give_their_messages()
    {
        using (var app = new AppOnPhone())
        {
            Assert.Contains("Please enter a Username.", app.Do("tap Sign In"));

            string screen = app.SignIn("jsmith", "nope");
            Assert.Contains("Password incorrect.", screen);
            // A wrong password empties the password field; an unknown logon shows the API's Not
            // Found.
            Assert.Contains("[txt_Password] Password: " + System.Environment.NewLine, screen);

            Assert.Contains("Error: Not Found", app.SignIn("nobody", "x"));

            // With the API down, sign-in shows a connection alert. After OK the app stays on Login
            // and is not logged in.
            app.StopApi();
            screen = app.SignIn();
            Assert.Contains("** Login - Error Connection:", screen);
            Assert.StartsWith("== Login ==", app.Do("answer OK"));
            Assert.False(App.IsUserLoggedIn);
        }
    }

    [Fact]
    public void Dashboard_opens_Counting_and_Inquiry()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();

            Assert.StartsWith("== Counting ==", app.Do("tap Counting"));
            Assert.StartsWith("== Dashboard ==", app.Do("back"));
            Assert.StartsWith("== Inquiry ==", app.Do("tap Inquiry"));
        }
    }

    [Fact]
    public void Side_menu_greets_opens_Settings_and_its_hidden_commands_open_the_pages()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();

            string screen = app.Do("menu");
            Assert.StartsWith("== Menu ==", screen);
            Assert.Contains("Welcome, jsmith", screen);
            Assert.StartsWith("== Settings ==", app.Do("tap Settings"));
            // Opening a page from the menu closes the flyout.
            Assert.False(utilities.getMainNavPage().IsPresented);

            app.Do("menu");
            // These commands sit on the flyout's binding context, a MenuPageViewModel, and are
            // executed directly.
            var menu = (MenuPageViewModel)utilities.getMainNavPage().Flyout.BindingContext;
            Assert.StartsWith("== Counting ==", app.Phone.Run(() => menu.GoCountingCommand.Execute(null)));
            Assert.StartsWith("== Inquiry ==", app.Phone.Run(() => menu.GoInquiryCommand.Execute(null)));
            Assert.StartsWith("== Login ==", app.Phone.Run(() => menu.GoLoginCommand.Execute(null)));
        }
    }

    [Fact]
    public void Logout_forgets_the_user_and_shows_Login_as_a_first_start_does()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();

            string screen = app.Do("menu", "tap Logout");

            Assert.StartsWith("== Login ==", screen);
            Assert.False(App.IsUserLoggedIn);
            Assert.Null(App.UserContainer);
            // Logout also removes the saved logon, which is why a restart then shows Login.
            Assert.False(Application.Current.Properties.ContainsKey(utilities.m_USER_LOGON));
            Assert.StartsWith("== Login ==", app.Start());
        }
    }

    [Fact]
    public void Test_mode_is_saved_at_once_and_sends_the_calls_to_the_test_site()
    {
        using (var app = new AppOnPhone())
        {
            app.SignIn();
            string screen = app.Do("menu", "tap Settings");
            Assert.Contains("Device Model: ", screen);
            Assert.Contains("App Version: 1.0.0", screen);
            // The switch is saved as soon as it is toggled, so the restart below still shows it
            // on.
            Assert.Contains("TEST MODE toggled ON successfully", app.Do("toggle switch_IsTestMode"));
            Assert.Contains("* TEST MODE. You can change this in Settings.", app.Do("menu", "tap Logout"));
            app.SignIn();

            app.Start();
            Assert.Contains("[switch_IsTestMode] on", app.Do("menu", "tap Settings"));
            Assert.Contains("* TEST MODE. You can change this in Settings.", app.Do("back", "tap Inquiry"));
            Assert.Contains("* TEST MODE. You can change this in Settings.", app.Do("back", "tap Counting"));
            app.Do("type txt_Badge 123456", "type txt_Zone A100", "type txt_Item 1000001");

            // In test mode, counting posts only to the TEST site.
            Assert.Single(app.Transactions(WebApiServer.TEST));
            Assert.Empty(app.Transactions(WebApiServer.LIVE));

            // Toggling the switch off again sends the next count to LIVE.
            app.Do("back", "menu", "tap Settings", "toggle switch_IsTestMode", "back", "tap Counting");
            app.Do("type txt_Badge 123456", "type txt_Zone A100", "type txt_Item 1000001");
            Assert.Single(app.Transactions(WebApiServer.LIVE));
        }
    }
}
