// Replacement of ZXing.Net.Mobile.Forms' ZXingDefaultOverlay, which no registry here serves: a Grid
// with a "Flash" button.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        readonly Button flash = new Button { Text = "Flash", IsVisible = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(flash);
        }

        public bool ShowFlashButton
        {
            get { return flash.IsVisible; }
            set { flash.IsVisible = value; }
        }
    }
}
