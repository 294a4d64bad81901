using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Composite.Resources;
using Composite.Models;
using System.Windows.Media;
using System.Collections;


namespace Composite
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// True after activation when the process was not preserved, so pages know saved state must
        /// be restored.
        /// </summary>
        public bool IsTombstoned { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Must run after InitializeComponent so the system brushes exist in the application
            // resources to be recoloured.
            MergeCustomColors();

            // Phone-specific initialization
            InitializePhoneApplication();
            
            // Initialize the dispatcher manager.
            SmartDispatcher.Init();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                // Stops the screen locking during debug sessions only.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            
        }

        /// <summary>
        /// Copies colours from Styles.xaml into the matching system brushes in place, so controls
        /// that use the system keys pick up the custom colours.
        /// </summary>
        private void MergeCustomColors()
        {
            var appResources = new ResourceDictionary();
            var path = String.Format("/Composite;component/Styles/Styles.xaml");
            var styles = new ResourceDictionary { Source = new Uri(path, UriKind.Relative) };
            appResources.MergedDictionaries.Add(styles);

            var systemResources = Application.Current.Resources;
            foreach (DictionaryEntry entry in appResources.MergedDictionaries[0])
            {
                var customColor = entry.Value as SolidColorBrush;
                var systemColor = systemResources[entry.Key] as SolidColorBrush;

                // Only keys present in both dictionaries as solid brushes are changed; all others
                // are left as they are.
                if (systemColor != null && customColor != null)
                {
                    systemColor.Color = customColor.Color;
                }
            }
        }


        #region Event Handlers

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Set the trial mode
            Settings.Default.TrialMode.IsTrial();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, Microsoft.Phone.Shell.ActivatedEventArgs e)
        {
            // Set the trial mode
            Settings.Default.TrialMode.IsTrial();

            // Check if the application is tombstoned.
            this.IsTombstoned = !e.IsApplicationInstancePreserved;
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #endregion

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;
            
            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
