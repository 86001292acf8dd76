// Stands in for the Windows Phone 7.1 runtime: app bar, app lifetime, Marketplace licence and network
// state (Microsoft.Phone.Shell, .Marketplace, .Net.NetworkInformation).
using System;
using System.Collections.Generic;
using WindowsPhone;

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public List<ApplicationBarMenuItem> Buttons { get; } = new List<ApplicationBarMenuItem>();

        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem : IClickable
    {
        public string Text { get; set; }

        public event EventHandler Click;

        void IClickable.Press() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem { }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Activated and Deactivated are declared but never raised in this stub, whereas the phone
        /// raises them when the app is left and returned to.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());

        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The app is never bought here: it is a trial unless a test's own call says otherwise.</summary>
    public class LicenseInformation
    {
        internal static bool Trial = true;

        public bool IsTrial() => Trial;
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
    }
}
