// Written by hand in place of the build's XAML step for MainPage.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace galdeRel
{
    public partial class MainPage
    {
        internal Pivot pivot;
        internal ListBox hosts;
        internal TextBox port;
        internal TextBox new_Name;
        internal TextBox new_ip;
        internal TextBox new_mac;
        internal TextBox new_comment;
        internal TextBlock _status;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/galdeRel;component/MainPage.xaml", UriKind.Relative));
            pivot = (Pivot)FindName("pivot");
            hosts = (ListBox)FindName("hosts");
            port = (TextBox)FindName("port");
            new_Name = (TextBox)FindName("new_Name");
            new_ip = (TextBox)FindName("new_ip");
            new_mac = (TextBox)FindName("new_mac");
            new_comment = (TextBox)FindName("new_comment");
            _status = (TextBlock)FindName("_status");
        }
    }
}
