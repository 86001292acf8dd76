using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;

namespace galdeRel
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// Cached copy of the persisted "packet_count" setting; it is reloaded before each
        /// single-host wake.
        /// </summary>
        public static Int16 _countMagicPacket = 0;

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // The database file must exist before any page makes a context and queries Hosts.
            HostDBDataContext context = new HostDBDataContext(HostDBDataContext.DBConnectionString);
            if (!context.DatabaseExists())
            {
                context.CreateDatabase();
                
            }
            context.Dispose();
            

            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();


            // Phone-specific initialization
            InitializePhoneApplication();
            
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            System.IO.IsolatedStorage.IsolatedStorageSettings settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;

           // Initialize settings
            if (!settings.Contains("port"))
            {
                // Default target port is 7.
                settings.Add("port", 7);
            }
            if (!settings.Contains("packet_count"))
            {
                // Trial wake counter. It starts at zero only on the first launch and is then kept
                // across runs.
                settings.Add("packet_count", 0);
            }
            
            // Saves now so the defaults stay even if the app is ended without closing.
            settings.Save();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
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
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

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

        #endregion

        /// <summary>
        /// Tapping a host card wakes that host. Trial users are blocked once ten signals have been
        /// sent.
        /// </summary>
        private void Grid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
           
                try
                {
                    if (Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable)
                    {
                        System.IO.IsolatedStorage.IsolatedStorageSettings settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
                        // The limit is read from persisted settings, so reinstalling is the only
                        // way the count starts over.
                        _countMagicPacket = Convert.ToInt16(settings["packet_count"]);
                        // Example: with a count of 10 in trial mode, the wake is refused; with 9,
                        // it is sent and the count becomes 10.
                        if (new LicenseInformation().IsTrial() && _countMagicPacket >= 10)
                        {
                            MessageBox.Show("In Trail Version you can only send 10 Wake On Lan calls! Please buy the app.", "Trail Version", MessageBoxButton.OK);

                        } else {
                            // The Grid's DataContext is the Host that the template is bound to.
                            Grid container = (Grid)sender;
                            Host host = (Host)container.DataContext;
                            host.WakeUp();
                            // The counter only grows in trial mode and only after WakeUp returned
                            // without throwing.
                            if (new LicenseInformation().IsTrial())
                            {
                                settings["packet_count"] = Convert.ToInt16(settings["packet_count"]) + 1;
                                settings.Save();
                            }

                            // Reaches the page through the root frame because this handler lives
                            // in App, where templates in application resources send their events.
                            PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                            MainPage mp = frame.Content as MainPage;
                            mp.SignalSend("Signal has been send.");
                        }
                    }
                    else
                    {
                        MessageBox.Show("No network available!", "Error", MessageBoxButton.OK);

                    }
               }
                catch (Exception ex)
                {
                    // Shows the inner exception's message when there is one, since the outer
                    // exception's text is often only a wrapper.
                    MessageBox.Show((ex.InnerException ?? ex).Message, "Error", MessageBoxButton.OK);
                }

           

            
        }

        /// <summary>
        /// Highlights the tapped host: every card's line is set back to 3 and the tapped one
        /// becomes 5.
        /// </summary>
        private void Grid_Tab_Contaier(object sender, System.Windows.Input.GestureEventArgs e)
        {

            Grid container = (Grid)sender;

            System.Windows.Media.Animation.Storyboard myStory = (Storyboard)container.Resources["TabHostAni"];
            myStory.Begin();
            
            PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
            MainPage mp = frame.Content as MainPage;

            // ContainerFromIndex gives null for items whose container has not been created; those
            // are skipped.
            for (int i = 0; i < mp.hosts.Items.Count; i++)
            {
                ListBoxItem myListBoxItem = (ListBoxItem)(mp.hosts.ItemContainerGenerator.ContainerFromIndex(i));
                if (myListBoxItem == null)
                    continue;
                Grid grd = FindFirstElementInVisualTree<Grid>(myListBoxItem);
                Rectangle rec = (Rectangle)grd.FindName("line");
                rec.Height = 3;
            }

            Rectangle myRec = (Rectangle)container.FindName("line");
            myRec.Height = 5;

        }

        /// <summary>
        /// Depth-first search returning the first descendant of type T, or null when none exists. A
        /// leaf returns null right away.
        /// </summary>
        private T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0)
                return null;

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);

                if (child != null && child is T)
                    return (T)child;
                else
                {
                    var result = FindFirstElementInVisualTree<T>(child);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }
    }
}
