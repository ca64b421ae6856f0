using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using NORROVIO.ScoreCenter.Common.Extensions;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.Utilities;
using NORROVIO.ScoreCenter.ViewModels;
using NORROVIO.ScoreCenter.Services;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Title = NORROVIO.ScoreCenter.Models.Title;

namespace NORROVIO.ScoreCenter
{
    public partial class App
    {
        private const string AppSettingsFileName = "app.settings";
        public static AppSettings Settings { get; private set; }
        public PhoneApplicationFrame RootFrame { get; private set; }
        private bool _isShuttingDown;
        private bool phoneApplicationInitialized;

        public App()
        {
            // Hooked before any other start-up step so failures during initialisation are logged
            // too.
            UnhandledException += Application_UnhandledException;

            InitializeComponent();
            InitializePhoneApplication();

            // The frame style must come after InitializeComponent, which loads the Resources
            // dictionary.
            RootFrame.Style = Resources["NORROVIOFrame"] as Style;

            InitializeAppSettings();
            InitializeJsonParser();
            // Disabling idle detection keeps the app running while the screen locks.
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
        }

        private static void InitializeAppSettings()
        {
            // Read the app settings from isolated storage.
            Settings = IsoStorageFileExtensions.ReadFromIsoStorage<AppSettings>
                (IsolatedStorageFile.GetUserStoreForApplication(), AppSettingsFileName);
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            ShellViewModel.Instance.Load(true);
            // The report saved by a crash is offered once the first page is shown.
            NavigatedEventHandler reportErrors = null;
            reportErrors = (s, args) =>
            {
                RootFrame.Navigated -= reportErrors;
                RootFrame.Dispatcher.BeginInvoke(CrashHandler.ReportErrors);
            };
            RootFrame.Navigated += reportErrors;
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            ShellViewModel.Instance.Load(false);
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Set before cancelling requests, so ObjectDisposedExceptions raised by the
            // cancellation are ignored in the unhandled-exception handler.
            _isShuttingDown = true;
            WebRequestService.Current.CancelAllRequests();
            // Save the app settings in case it was never explicitly done.
            IsoStorageFileExtensions.WriteToIsoStorage(IsolatedStorageFile.GetUserStoreForApplication(),
                                                       AppSettingsFileName, Settings);
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            _isShuttingDown = true;
            WebRequestService.Current.CancelAllRequests();
            // Save the app settings in case it was never explicitly done.
            IsoStorageFileExtensions.WriteToIsoStorage(IsolatedStorageFile.GetUserStoreForApplication(),
                                                       AppSettingsFileName, Settings);
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
                // A navigation has failed; break into the debugger
                Debugger.Break();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Save the app settings in case it was never explicitly done.
            IsoStorageFileExtensions.WriteToIsoStorage(IsolatedStorageFile.GetUserStoreForApplication(),
                                                       AppSettingsFileName, Settings);

            // Exceptions from objects disposed during shutdown are expected and are neither logged
            // nor allowed to crash the app.
            if (_isShuttingDown && e.ExceptionObject is ObjectDisposedException)
            {
                e.Handled = true;
                return;
            }

            // Handled stays false, so the app still terminates; the saved report is offered on the
            // next start.
            CrashHandler.LogFatalException(e.ExceptionObject);
        }

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation, keeping the splash screen visible
            // until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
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

        private static void InitializeJsonParser()
        {
            //Preload
            try
            {
                // Deserialising a small sample at start-up loads the serializer once, so the first
                // real parse is not slowed; all errors are ignored.
                JsonConvert.DeserializeObject("{\"sport\": \"The Lead\", \"league\": \"\"}", typeof(Title), new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    Error = delegate(object sender, ErrorEventArgs args)
                    {
					//Handled
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        private static void SetUpTileSchedule()
        {
            // Onetime recurrence fetches the tile image once after the interval rather than every
            // hour.
            var schedule = new ShellTileSchedule
            {
                Interval = UpdateInterval.EveryHour,
                Recurrence = UpdateRecurrence.Onetime,
                RemoteImageUri = new Uri(Constants.ScheduledTileUrl)
            };
            schedule.Start();
        }
    }
}
