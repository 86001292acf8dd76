/*
 * Drives the main page: a pivot whose first item lists saved hosts and whose second holds the host
 * form. The page keeps one data context for its lifetime and mirrors its Hosts table into an
 * observable collection the list binds to, so add, edit and delete change both. Inserts are queued
 * and reach the database when the page is left, while deletes are submitted at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using pridevel.Functions.WP7.WOL;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Net;

namespace galdeRel
{
    public partial class MainPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Lives as long as the page; the Host objects in Hosts come from it, so delete and edit
        /// can hand those same objects back to DeleteOnSubmit.
        /// </summary>
        HostDBDataContext context;

        public MainPage()
        {
            InitializeComponent();
            context = new HostDBDataContext(HostDBDataContext.DBConnectionString);
            this.Loaded += new RoutedEventHandler(MainPage_Loaded); 

        }

        #region Functions
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Rebuilt on each arrival by querying the table again; hosts added before leaving were
            // submitted by OnNavigatedFrom, so they reappear.
            this.Hosts = new ObservableCollection<Host>(this.context.Hosts);
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Flushes inserts queued by btn_save_Click; without it a new host would exist only in
            // the in-memory list.
            this.context.SubmitChanges();
            base.OnNavigatedFrom(e);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Reading the key throws if it is missing, so this depends on Application_Launching
            // having seeded "port".
            port.Text = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["port"].ToString();
            // Making the page the list's binding source lets bindings reach the Hosts property,
            // whose setter raises PropertyChanged when OnNavigatedTo replaces it.
            this.hosts.DataContext = this; // Setup binding
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            if (Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable)
            {
                // Acts only while the host list is shown; on the form item the menu click does
                // nothing.
                if (this.pivot.SelectedItem == this.pivot.Items[0])
                {
                    try
                    {
                        foreach (Object item in this.hosts.Items)
                        {
                            Host host = (Host)item;
                            host.WakeUp();

                        }
                        // The status appears only when at least one host was signalled, so an
                        // empty list gives no feedback.
                        if(this.hosts.Items.Count()>0)
                            SignalSend("Signal has been send.");
                    }
                    catch (Exception ex)
                    {
                        // As in Grid_Tap, a wake that fails is shown and ends the loop.
                        MessageBox.Show((ex.InnerException ?? ex).Message, "Error", MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                 MessageBox.Show("No network available!", "Error", MessageBoxButton.OK);

            }
        }
        #endregion
        #region UI-Events
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            IPAddress rAdress;
            // All three must pass: a non-empty name, text IPAddress can parse, and a MAC of
            // uppercase hex pairs as Helper.IsMAC demands.
            if (!String.IsNullOrEmpty(new_Name.Text) && IPAddress.TryParse(new_ip.Text, out rAdress) && Helper.IsMAC(new_mac.Text))
            {
                Host row = new Host() { Name = new_Name.Text, IP = new_ip.Text, MAC = new_mac.Text, Comment=new_comment.Text };
                this.Hosts.Add(row);
                // Only queued here; the row is written when OnNavigatedFrom, a delete or an edit
                // next calls SubmitChanges.
                context.Hosts.InsertOnSubmit(row);
                SignalSend("Host was saved.");
            }
            else
            {
                MessageBox.Show("Input is invalid! Please try again.", "Error", MessageBoxButton.OK);
            }
        }


        private void save_config_Click(object sender, RoutedEventArgs e)
        {
            System.IO.IsolatedStorage.IsolatedStorageSettings settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
            int rPort;
            // Empty or non-numeric text is refused, as btn_save_Click refuses bad input.
            if (Int32.TryParse(port.Text, out rPort))
            {
                settings["port"] = rPort;
                settings.Save();

                SignalSend("Configuration saved.");
            }
            else
            {
                MessageBox.Show("Input is invalid! Please try again.", "Error", MessageBoxButton.OK);
            }
        }

        private void add_Host_Click(object sender, EventArgs e)
        {
            this.pivot.SelectedItem = this.pivot.Items[1];
        }

        private void delete_host_Click(object sender, EventArgs e)
        {
            if (this.pivot.SelectedItem == this.pivot.Items[0])
            {
                Host selectedHost = (Host)this.hosts.SelectedItem;
                if (selectedHost == null)
                    return;

                this.Hosts.Remove(selectedHost);

                // Remove row from database and save
                this.context.Hosts.DeleteOnSubmit(selectedHost);
                // Submitting here also writes any inserts still queued from btn_save_Click.
                this.context.SubmitChanges();
            }
        }

        public void SignalSend(string msg)
        {
            // The text is set directly, so callers must be on the UI thread; only the timer setup
            // is posted through the Dispatcher.
            _status.Text = msg;
                //update UI on UI/Main Thread using Dispatcher
            this.Dispatcher.BeginInvoke(() =>
            {
                System.Windows.Threading.DispatcherTimer dt = new System.Windows.Threading.DispatcherTimer();
                dt.Interval = TimeSpan.FromSeconds(1.5);
                // The timer fires once: its first tick stops it and clears the text. A message at
                // 0 s and another at 1 s start two timers, and the first clears the second message
                // at 1.5 s.
                dt.Tick += (sender, args) =>
                {
                    dt.Stop();
                    _status.Text = "";
                };
                dt.Start();
               
            }); 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private ObservableCollection<Host> _hosts;
        /// <summary>
        /// Replacing the collection raises PropertyChanged so the bound list switches to it; adds
        /// and removes notify through ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Host> Hosts
        {
            get
            {
                return _hosts;
            }
            set
            {
                _hosts = value;
                NotifyPropertyChanged("Hosts");
            }
        }

        #endregion

        private void edit_Host_Click(object sender, EventArgs e)
        {
            if (this.pivot.SelectedItem == this.pivot.Items[0])
            {
                if (this.hosts.SelectedItem != null)
                {
                    this.pivot.SelectedItem = this.pivot.Items[1];
                    Host selectedHost = (Host)this.hosts.SelectedItem;
                    this.new_Name.Text = selectedHost.Name;
                    this.new_ip.Text = selectedHost.IP;
                    this.new_mac.Text = selectedHost.MAC;
                    this.new_comment.Text = selectedHost.Comment;

                    // Remove row from UI-List
                    this.Hosts.Remove(selectedHost);

                    // Remove row from database and save
                    this.context.Hosts.DeleteOnSubmit(selectedHost);
                    // Until the form is saved, the host exists in neither the list nor the
                    // database, and saving inserts it as a new row with a new HostId.
                    this.context.SubmitChanges();
                }
            }
        }
    }

}
