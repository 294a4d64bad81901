/*
 * About page whose buttons open a web page, the store review page, an email composer or the user
 * guide page. Each external launch sits in a try block that discards any exception. The web and
 * review paths check isTaskRunning before launching; the email helper sets and clears it without
 * checking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Net.NetworkInformation;
using System.Device.Location;

using Composite.Resources;

namespace Composite
{
    public partial class About : PhoneApplicationPage
    {
        /// <summary>
        /// True only while a launcher's Show call is running, because each path clears it right
        /// after Show returns.
        /// </summary>
        private bool isTaskRunning = false;

        #region Initialization and State Transfer
        #endregion
        public About()
        {
            InitializeComponent();
        }

        #region App State
        #endregion

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }   

        #region Control Events
        #endregion

        private void ButtonFlickr_Click(object sender, RoutedEventArgs e)
        {
            this.ShowWebBrowser(AppResources.FlickURL);
        }

        /// <summary>
        /// The Uri is built before the try, so a string that is not an absolute URI throws out of
        /// this method.
        /// </summary>
        private void ShowWebBrowser(string uri)
        {
            if (!this.isTaskRunning)
            {
                this.isTaskRunning = true;

                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri(uri);

                try
                {
                    // Any exception from Show is discarded, and the flag is cleared either way.
                    webBrowserTask.Show();
                }
                catch (Exception)
                {
                }

                this.isTaskRunning = false;
            }
        }

        private void ShowEmail(string to, string subject, string body)
        {
            // The flag is not checked here, so an email launch goes ahead even while another task
            // is marked running.
            this.isTaskRunning = true;

            var composer = new EmailComposeTask();
            composer.To = to;
            composer.Subject = subject;
            composer.Body = body;

            try
            {
                composer.Show();
            }
            catch (Exception)
            {
            }

            this.isTaskRunning = false;
        }

        private void ButtonUserGuide_Click(object sender, RoutedEventArgs e)
        {
            // The path is relative to the application package.
            this.NavigationService.Navigate(new Uri("/Views/UserGuide.xaml", UriKind.Relative));
        }

        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            this.ShowEmail(AppResources.SubmitEmail, AppResources.SubmitSubject, AppResources.SubmitBody);
        }

        private void ButtonRate_Click(object sender, RoutedEventArgs e)
        {
            if (!this.isTaskRunning)
            {
                this.isTaskRunning = true;

                var marketplaceReviewTask = new MarketplaceReviewTask();

                try
                {
                    marketplaceReviewTask.Show();
                }
                catch (Exception)
                {
                }

                this.isTaskRunning = false;
            }
        }

        private void ButtonEmail_Click(object sender, RoutedEventArgs e)
        {
            // The support email opens with an empty body, reusing the submit subject.
            this.ShowEmail(AppResources.SupportEmail, AppResources.SubmitSubject, string.Empty);
        }

        private void ButtonMatchbox_Click(object sender, RoutedEventArgs e)
        {
            this.ShowWebBrowser(AppResources.MatchboxURL);
        }
    }
}
