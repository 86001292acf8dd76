/*
 * Maps one saved wake-on-LAN target to a row of the local database and tells bound UI about each
 * property change. Each column property stores its backing field and raises PropertyChanged; only
 * HostId skips the event when the value is unchanged. WakeUp reads the port from application
 * settings, which App's launch handler seeds with 7, and sends the signal to this host's IP and
 * MAC.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using pridevel.Functions.WP7.WOL;

namespace galdeRel
{
    [Table]
    public class Host:INotifyPropertyChanged
    {
        private int _hostId;
        /// <summary>
        /// The database assigns the key on insert and AutoSync copies it back into HostId, so a new
        /// Host keeps 0 until it has been submitted.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int HostId
        {
            get
            {
                return _hostId;
            }
            set
            {
                if (_hostId != value)
                {
                    _hostId = value;
                    NotifyPropertyChanged("HostId");
                }
            }
        }
 
        private string _name;
        [Column]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {

                _name = value;
                NotifyPropertyChanged("Name");
              
            }
        }
 
        private string _ip;
        [Column]
        public string IP
        {
            get
            {
                return _ip;
            }
            set
            {
                   _ip = value;
                   NotifyPropertyChanged("IP");
                            
            }
        }
 
        private string _mac;
        [Column]
        public string MAC
        {
            get
            {
                return _mac;
            }
            set
            {
                    _mac = value;            
                    NotifyPropertyChanged("MAC");             
            }
        }

        private string _nic_manufacturer;
        [Column(CanBeNull=true)]
        public string NIC_Manufacture{
            get
            {
             return _nic_manufacturer;
            }
            set
            {
                _nic_manufacturer = value;
                NotifyPropertyChanged("NIC_Manufacture");
            }
        }

        private string comment;
        [Column(CanBeNull = true)]
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
                NotifyPropertyChanged("Comment");
            }
        } 

        public void WakeUp()
        {
            WakeOnLan wol = new WakeOnLan();
            System.IO.IsolatedStorage.IsolatedStorageSettings settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;

            // Convert.ToInt32 accepts the stored value whether it was seeded at launch or written
            // by the config page; a missing "port" key makes the settings indexer throw, and both
            // callers catch and show that.
            wol.SendSignal(this.IP, Convert.ToInt32(settings["port"]), this.MAC);

        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a listener is attached; with none, the setters just store the
        /// value.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
