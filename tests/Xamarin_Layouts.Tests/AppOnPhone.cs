using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandInPhone;
using WebApi;
using Xamarin_Layouts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The app started on the stand-in phone, against a Web API replacement of its own.
/// </summary>
public sealed class AppOnPhone : IDisposable
{
    public WebApiServer Api { get; private set; } = WebApiServer.StartOnFreePort();
    public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
    public Phone Phone { get; private set; }
    readonly int givenTransactions;

    public AppOnPhone()
    {
        Environment.SetEnvironmentVariable("WDS_API_HOST", Api.Url);
        givenTransactions = Api.Rows(WebApiServer.LIVE, "transactions").Count;
        Start();
    }

    /// <summary>
    /// Starts the app anew on the same data folder, as a new process would.
    /// </summary>
    public string Start()
    {
        Phone?.Dispose();
        App.IsUserLoggedIn = false;
        App.UserContainer = null;
        Phone = new Phone(DataDir);
        return Phone.Screen();
    }

    public string Do(params string[] _commands)
    {
        string screen = "";
        foreach (string command in _commands)
        {
            screen = Phone.Do(command);
        }
        Assert.DoesNotContain("!! ", screen);
        return screen;
    }

    public string SignIn(string _logon = "jsmith", string _pass = "count123")
    {
        return Do("fill txt_User " + _logon, "fill txt_Password " + _pass, "tap Sign In");
    }

    /// <summary>
    /// Signed in, on Counting with badge 123456 and zone A100 accepted.
    /// </summary>
    public string AtCountingItem()
    {
        SignIn();
        return Do("tap Counting", "type txt_Badge 123456", "type txt_Zone A100");
    }

    /// <summary>
    /// The transactions the app has posted to a site.
    /// </summary>
    public JObject[] Transactions(string _site = WebApiServer.LIVE)
    {
        return Api.Rows(_site, "transactions").OfType<JObject>().Skip(givenTransactions).ToArray();
    }

    public void StopApi()
    {
        Api.Dispose();
    }

    /// <summary>
    /// Starts the Web API replacement again on the same address, with data.json's rows.
    /// </summary>
    public void RestartApi()
    {
        Api = new WebApiServer(Api.Url);
    }

    public void Dispose()
    {
        Phone.Dispose();
        Api.Dispose();
        Environment.SetEnvironmentVariable("WDS_API_HOST", null);
        Directory.Delete(DataDir, true);
    }
}
