/*
 * Checks the wake-on-LAN sender against a loopback UDP listener, and the MAC format check on its
 * own.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using galdeRel;
using pridevel.Functions.WP7.WOL;
using Xunit;

public class LibraryTests
{
    [Theory]
    [InlineData("00:1A:2B:3C:4D:5E")]
    [InlineData("00-1A-2B-3C-4D-5E")]
    public void SendSignalSendsOneMagicPacketDatagram(string mac)
    {
        // Port 0 lets the system pick a free port, and the receive timeout makes a missing
        // datagram fail the test instead of hanging it.
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Client.ReceiveTimeout = 5000;
        new WakeOnLan().SendSignal("127.0.0.1", ((IPEndPoint)listener.Client.LocalEndPoint).Port, mac);
        IPEndPoint from = null;
        var address = new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
        // The expected magic packet is six 0xFF bytes followed by the six-byte MAC repeated 16
        // times, 102 bytes in all, whichever separator the MAC used.
        Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(address, 16).SelectMany(b => b)), listener.Receive(ref from));
    }

    [Fact]
    public void SendSignalRejectsAMacItCannotRead()
    {
        Assert.Throws<FormatException>(() => new WakeOnLan().SendSignal("127.0.0.1", 9, "00:1A:2B:3C:4D:GG"));
        // Three groups fail with an index error rather than a format error, so the sender reads
        // six groups without counting them first.
        Assert.Throws<IndexOutOfRangeException>(() => new WakeOnLan().SendSignal("127.0.0.1", 9, "00:1A:2B"));
    }

    [Fact]
    public void IsMACAcceptsSixUppercaseHexGroupsSeparatedByColonOrDash()
    {
        Assert.True(Helper.IsMAC("00:1A:2B:3C:4D:5E"));
        Assert.True(Helper.IsMAC("00-1A-2B-3C-4D-5E"));
        // Separators are checked per position, so colons and dashes may be mixed.
        Assert.True(Helper.IsMAC("00:1A-2B:3C-4D:5E"));
        Assert.False(Helper.IsMAC("00:1a:2b:3c:4d:5e"));
        Assert.False(Helper.IsMAC("00:1A:2B:3C:4D"));
        Assert.False(Helper.IsMAC("00:1A:2B:3C:4D:5E:6F"));
        Assert.False(Helper.IsMAC("001A2B3C4D5E"));
        Assert.Throws<ArgumentNullException>(() => Helper.IsMAC(null));
    }
}
