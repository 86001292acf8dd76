/*
 * Runs scripted phone sessions against the real app assembly and checks the printed screens and
 * the UDP datagrams caught by a loopback listener. Every Run in one test shares that test's
 * isolated-storage folder, so a later Run sees the hosts and the configuration an earlier one
 * saved. The listener's port reaches the app only through the config pivot, and Packets drains
 * whatever arrived until half a second passes with nothing new.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Phone.Marketplace;
using WindowsPhone;
using Xunit;

/// <summary>Drives the app through the phone program's own entry, as a user types, each test with a fresh isolated-storage folder.</summary>
public class PhoneTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and listener,
    /// and Dispose removes both.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("galdeRel").FullName;
    private readonly UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public void Dispose()
    {
        listener.Dispose();
        Directory.Delete(folder, true);
    }

    private int Port => ((IPEndPoint)listener.Client.LocalEndPoint).Port;

    /// <summary>The screens the phone printed, one for each command after the start.</summary>
    private string[] Run(params string[] commands)
    {
        var output = new StringWriter();
        Assert.Equal(0, Phone.Run(typeof(galdeRel.App).Assembly.Location, folder, new StringReader(string.Join("\n", commands)), output));
        // Text before the first separator is dropped, so index 0 is the screen shown at start and
        // index n is the screen after the nth command; Run() with no commands still returns the
        // start screen.
        return output.ToString().Split("----------------------------------------")[1..];
    }

    /// <summary>
    /// Five commands per host, so a host's save screen lands at index 5, 10 and so on.
    /// </summary>
    private static string[] AddHost(string name, string mac) =>
        new[] { "pivot add host", "type new_Name " + name, "type new_ip 127.0.0.1", "type new_mac " + mac, "click btn_save" };

    /// <summary>
    /// After both hosts are added, the port is set to the listener's port and the hosts pivot is
    /// shown again, ready for taps.
    /// </summary>
    private string[] TwoHostsOnTheTestPort() =>
        AddHost("one", "00:11:22:33:44:01").Concat(AddHost("two", "00-11-22-33-44-02"))
            .Concat(new[] { "pivot config", "type port " + Port, "click save_config", "pivot hosts" }).ToArray();

    private List<byte[]> Packets()
    {
        var packets = new List<byte[]>();
        // On timeout Receive throws SocketException, which ends the otherwise endless loop and
        // returns what was collected.
        listener.Client.ReceiveTimeout = 500;
        try
        {
            for (IPEndPoint from = null; ; )
                packets.Add(listener.Receive(ref from));
        }
        catch (SocketException)
        {
            return packets;
        }
    }

    [Fact]
    public void AddedHostsAreListedAgainOnTheNextStart()
    {
        var screens = Run(AddHost("one", "00:11:22:33:44:01").Concat(AddHost("two", "00-11-22-33-44-02"))
            .Concat(new[] { "type new_Name", "click btn_save", "pivot config", "type port abc", "click save_config" }).ToArray());
        Assert.Contains("_status: Host was saved.", screens[5]);
        // Counted from the end, ^4 is the save with an empty name and ^1 is the config save with
        // "abc", so both inputs are rejected.
        Assert.Contains("message box [Error]: Input is invalid! Please try again.", screens[^4]);
        Assert.Contains("message box [Error]: Input is invalid! Please try again.", screens[^1]);

        screens = Run("pivot config", "pivot help");
        Assert.Contains("1. one | 127.0.0.1 | 00:11:22:33:44:01", screens[0]);
        Assert.Contains("2. two | 127.0.0.1 | 00-11-22-33-44-02", screens[0]);
        Assert.DoesNotContain("3.", screens[0]);
        // Because "abc" was rejected, the port kept 7.
        Assert.Contains("port: [7]", screens[1]);
        Assert.Contains("Tap a host to wake it up.", screens[2]);
    }

    [Fact]
    public void TappingAHostWakesItOnTheConfiguredPortAndHighlightsItsCard()
    {
        var screens = Run(TwoHostsOnTheTestPort().Concat(new[] { "tap 2", "wait 2" }).ToArray());
        var packet = Assert.Single(Packets());
        // Byte 5 is the last 0xFF and bytes 6 to 11 are the MAC, here the second host's, parsed
        // from its dashed form.
        Assert.Equal(new byte[] { 0xFF, 0x00, 0x11, 0x22, 0x33, 0x44, 0x02 }, packet.Skip(5).Take(7));
        Assert.Contains("_status: Configuration saved.", screens[^4]);
        // ^2 is the screen after "tap 2", which marks the tapped card with ">"; ^1 follows "wait
        // 2", by which time the status text is empty.
        Assert.Contains("  1. one | 127.0.0.1 | 00:11:22:33:44:01 |   line=3", screens[^2]);
        Assert.Contains("> 2. two | 127.0.0.1 | 00-11-22-33-44-02 |   line=5", screens[^2]);
        Assert.Contains("_status: Signal has been send.", screens[^2]);
        Assert.Contains("_status: \n", screens[^1].Replace("\r", ""));

        // A fresh run shows the saved port, so the configuration was stored.
        Assert.Contains("port: [" + Port + "]", Run("pivot config")[1]);
    }

    [Fact]
    public void AWakeThatFailsShowsItsMessage()
    {
        // 70000 lies beyond the UDP port range, so the send fails on tap and the exception's
        // message is shown instead of the success status.
        var screens = Run(AddHost("one", "00:11:22:33:44:01").Concat(new[] { "pivot config", "type port 70000", "click save_config", "pivot hosts", "tap 1" }).ToArray());
        Assert.Contains("message box [Error]: Specified argument was out of the range", screens[^1]);
        Assert.DoesNotContain("Signal has been send.", screens[^1]);
    }

    [Fact]
    public void ATrialAppSendsTenWakesAndThenRefuses()
    {
        // Eleven taps give ten datagrams; only the last screen carries the trial message.
        var screens = Run(TwoHostsOnTheTestPort().Concat(Enumerable.Repeat("tap 1", 11)).ToArray());
        Assert.Equal(10, Packets().Count);
        Assert.DoesNotContain("Trail", string.Concat(screens[..^1]));
        Assert.Contains("message box [Trail Version]: In Trail Version you can only send 10 Wake On Lan calls!", screens[^1]);

        // The trial flag is static, so it is restored in finally to keep other tests in trial
        // mode; with it off, a tap in a new run sends again.
        LicenseInformation.Trial = false;
        try
        {
            Run("tap 1");
        }
        finally
        {
            LicenseInformation.Trial = true;
        }
        Assert.Single(Packets());
    }

    [Fact]
    public void WakeUpAllWakesEveryHostFromTheHostsPivotOnly()
    {
        Run(TwoHostsOnTheTestPort().Concat(new[] { "click wake up all" }).ToArray());
        Assert.Equal(2, Packets().Count);

        // On the help pivot the same button sends nothing.
        Run("pivot help", "click wake up all");
        Assert.Empty(Packets());
    }

    [Fact]
    public void EditAndDeleteTakeHostsOutOfTheListAndTheDatabase()
    {
        Run(AddHost("one", "00:11:22:33:44:01").Concat(AddHost("two", "00:11:22:33:44:02")).Concat(AddHost("three", "00:11:22:33:44:03")).ToArray());

        // Edit fills the form with "one" (2) and takes it off the list (3); saving appends it as
        // third (6); the final delete, with nothing tapped, leaves "two" first (16).
        var screens = Run("tap 1", "click edit", "pivot hosts", "pivot add host", "click btn_save", "pivot hosts", "tap 3", "click delete",
            "pivot add host", "click btn_save", "pivot hosts", "tap 2", "click delete", "tap 2", "click delete", "click delete");
        Assert.Contains("new_Name: [one]", screens[2]);
        Assert.DoesNotContain("one |", screens[3]);
        Assert.Contains("3. one |", screens[6]);
        Assert.DoesNotContain("one |", screens[8]);
        Assert.DoesNotContain("three |", screens[13]);
        Assert.DoesNotContain("one |", screens[15]);
        Assert.Contains("1. two |", screens[16]);

        // The deletions persist: the next start lists only "two".
        screens = Run();
        Assert.Contains("1. two", screens[0]);
        Assert.DoesNotContain("2.", screens[0]);
    }
}
