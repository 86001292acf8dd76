// Written by hand in place of the build's XAML step for App.xaml.
using System;
using System.Windows;

namespace galdeRel
{
    public partial class App
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/galdeRel;component/App.xaml", UriKind.Relative));
        }
    }
}
