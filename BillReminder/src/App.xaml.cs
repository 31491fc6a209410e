using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;
using System.Globalization;
using System.IO;

namespace BillReminder
{
    public partial class App : Application
    {
        public static class OptInPreference
        {
            public static bool RIOPTIN_DEFAULT = true;

            public static bool RIOptIn
            {
                get
                {
                    bool value;

                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<bool>("UsageDataCheckBoxSetting", out value))
                    {
                        return value;
                    }
                    else
                    {
                        return RIOPTIN_DEFAULT;
                    }
                }
                set
                {
                    IsolatedStorageSettings.ApplicationSettings["UsageDataCheckBoxSetting"] = value;
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
            }
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public string AppDataObject;

        public bool IsLaunching;
        public bool IsActivated;
        public bool IsTrial;

        private LicenseInformation _licenseInfo = new LicenseInformation();

        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // keep the application running when the phone is locked
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // to track changes in "is trial mode" variable
            IsTrial = _licenseInfo.IsTrial();

            this.Resources.Add("CurrentCulture", CultureInfo.CurrentCulture);

            IsLaunching = true;
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Restore values from the PhoneApplicationService.State dictionary object when returning to the application.
            if (PhoneApplicationService.Current.State.ContainsKey("dataObject"))
                AppDataObject = PhoneApplicationService.Current.State["dataObject"] as string;
           
            // to track changes in "is trial mode" variable
            IsTrial = _licenseInfo.IsTrial();
            
            IsActivated = true;
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Save data to PhoneApplicationService.State dictionary object when deactivating the application.
            if (!String.IsNullOrEmpty(AppDataObject))
            {
                PhoneApplicationService.Current.State["dataObject"] = AppDataObject;

                SaveDataToIsolatedStorage("DataFile.txt", AppDataObject);
            }         
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Save data to IsolatedStorage when closing the application.
            if (!String.IsNullOrEmpty(AppDataObject))
                SaveDataToIsolatedStorage("DataFile.txt", AppDataObject);
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }

            e.Handled = true;

            // catch the exception
            ErrorPage.exception = e.Exception;

            // show the error page
            RootFrame.Source = new Uri("/ErrorPage.xaml", UriKind.Relative);
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }

            e.Handled = true;

            // catch the exception
            ErrorPage.exception = e.ExceptionObject;

            // show the error page
            RootFrame.Source = new Uri("/ErrorPage.xaml", UriKind.Relative);
        }

        #region method to save data to Isolated Storage

        private void SaveDataToIsolatedStorage(string isoFileName, string value)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = iso.OpenFile(isoFileName, System.IO.FileMode.Create))
            {
                var writer = new StreamWriter(stream);
                writer.Write(value);
                writer.Close();
            }

            // update app setting with latest save file time to retrigger data binding and reload of data page
            IsolatedStorageSettings.ApplicationSettings["DataLastSave"] = DateTime.Now;
        }

        #endregion

        #region Phone application initialization

        private bool phoneApplicationInitialized;

        // Avoid double-initialization
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
