/*
 * Settings page that loads the stored test-mode flag into a switch and shows device info on each
 * appearance, and saves the flag to app properties whenever the switch toggles.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Xamarin_Layouts
{
  public partial class Settings : ContentPage
  {
    public Settings()
    {
      InitializeComponent();
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();

      switch_IsTestMode.IsToggled = await utilities.checkIsTestMode(null);

      lbl_Message.Text = "";
      lbl_DeviceInfo.Text = utilities.getDevice_Info();
    }
    //switch_IsTestMode_Toggled
    protected async void switch_IsTestMode_Toggled(object sender, ToggledEventArgs e)
    {
      if (e.Value == true)
      {
        lbl_Message.Text = "TEST MODE toggled ON successfully";
      }
      else
      {
        lbl_Message.Text = "TEST MODE toggled OFF successfully";
      }

      App.Current.Properties[utilities.m_IS_TEST_MODE] = e.Value;
      // Writes the properties dictionary to storage so the flag persists after the app closes.
      await App.Current.SavePropertiesAsync();
    }

  } // close class
} //close namespace
