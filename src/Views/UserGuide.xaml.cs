/*
 * Steps through five guide pages, each with a title, body text and image, using the app bar's back
 * and forward buttons. pageCount holds the current page, from 1 to 5. Each click moves it by one,
 * enables or disables the back button (index 0) and the forward button (index 2) at the ends, and
 * then SwitchContent loads that page. pageCount stays in range only because those buttons are
 * disabled at the bounds; SwitchContent ignores any other value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Composite.Resources;
using System.Windows.Media.Imaging;

namespace Composite.Views
{
    public partial class UserGuide : PhoneApplicationPage
    {
        /// <summary>
        /// Current page number, 1 to 5.
        /// </summary>
        private int pageCount;

        public UserGuide()
        {
            InitializeComponent();
            LayoutRoot.Loaded += new RoutedEventHandler(LayoutRoot_Loaded);
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // disable back button, because we're already on first page
            var button = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            button.IsEnabled = false;
            // Resets to the first page without calling SwitchContent, so this code sets the text
            // and image only after the first back or forward click.
            pageCount = 1;
        }

        private void AppBar_Back_Clicked(object sender, EventArgs e)
        {
            pageCount--;
            // disable back button when on first page
            if (pageCount == 1)
            {
                // Going from page 2 to page 1 disables back, which stops pageCount going below 1.
                var button = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                button.IsEnabled = false;
            }

            // enable forward button after not being on the last page
            if (pageCount == 4)
            {
                // Going from page 5 to page 4 makes forward usable again.
                var button = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
                button.IsEnabled = true;
            }

            SwitchContent();
        }

        private void AppBar_Close_Clicked(object sender, EventArgs e)
        {
            // Goes back only when the navigation history has a previous page; otherwise the click
            // does nothing.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void AppBar_Forward_Clicked(object sender, EventArgs e)
        {
            pageCount++;

            // enable back button after not being on the first page
            if (pageCount == 2)
            {
                // Leaving page 1 makes back usable again.
                var button = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                button.IsEnabled = true;
            }

            // disable forward button when on last page
            if (pageCount == 5)
            {
                // Reaching page 5 disables forward, which stops pageCount going past 5.
                var button = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
                button.IsEnabled = false;
            }

            SwitchContent();
        }

        private void SwitchContent()
        {
            var bitmap = new BitmapImage();
            // None turns off delayed creation, so the image starts loading as soon as UriSource is
            // set.
            bitmap.CreateOptions = BitmapCreateOptions.None;
            switch (pageCount)
            {
                case 1:
                    textBlockPage.Text = AppResources.UserGuidePage1;
                    textBlockPageText.Text = AppResources.UserGuidePage1Text;
                    bitmap.UriSource = new Uri(@"/Resources/Images/UserGuide/Instructions-1.png", UriKind.Relative);
                    image.Source = bitmap;
                    break;
                case 2:
                    textBlockPage.Text = AppResources.UserGuidePage2;
                    textBlockPageText.Text = AppResources.UserGuidePage2Text;
                    bitmap.UriSource = new Uri(@"/Resources/Images/UserGuide/Instructions-2.png", UriKind.Relative);
                    image.Source = bitmap;
                    break;
                case 3:
                    textBlockPage.Text = AppResources.UserGuidePage3;
                    textBlockPageText.Text = AppResources.UserGuidePage3Text;
                    bitmap.UriSource = new Uri(@"/Resources/Images/UserGuide/Instructions-3.png", UriKind.Relative);
                    image.Source = bitmap;
                    break;
                case 4:
                    textBlockPage.Text = AppResources.UserGuidePage4;
                    textBlockPageText.Text = AppResources.UserGuidePage4Text;
                    bitmap.UriSource = new Uri(@"/Resources/Images/UserGuide/Instructions-4.png", UriKind.Relative);
                    image.Source = bitmap;
                    break;
                case 5:
                    textBlockPage.Text = AppResources.UserGuidePage5;
                    textBlockPageText.Text = AppResources.UserGuidePage5Text;
                    bitmap.UriSource = new Uri(@"/Resources/Images/UserGuide/Instructions-5.png", UriKind.Relative);
                    image.Source = bitmap;
                    break;
                // Values outside 1 to 5 leave the page content as it is.
                default: break;
            }
        }
    }

}
