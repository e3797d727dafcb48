/*
 * Tests the server-browser component against a local browser service. The service is started for
 * each test on an OS-chosen loopback port, with a fixed token and an instances file. Every success
 * event writes to reply and every failure event writes to failure. Send clears both, makes the
 * call and plays frames until one of them is set. Availability must be checked first, because the
 * tests expect every other call to fail until a check has succeeded. Disposal stops the service,
 * deletes the temporary file and then runs the base cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using ServerBrowserService;
using UnityEngine;
using Xunit;
using static EdgeGapServerBrowser;

/// <summary>EdgeGapServerBrowser against the local server-browser replacement, started for each test on a free loopback port.</summary>
public class Part003ServersTests : SceneTest, IDisposable
{
    const string Token = "test-token";
    /// <summary>
    /// Three instances: a and b run policy p and c alone runs policy q. They have one, three and
    /// two seats in a single slot named "s", and only a has a location.
    /// </summary>
    const string Instances = @"[
        { ""request_id"": ""a"", ""policy_name"": ""p"", ""created_at"": ""2025-01-01T00:00:00Z"", ""public_ip"": ""192.0.2.1"",
          ""ports"": { ""gameport"": { ""external"": 40001 } }, ""location"": { ""city"": ""Oslo"" }, ""slots"": [ { ""name"": ""s"", ""seats"": 1 } ] },
        { ""request_id"": ""b"", ""policy_name"": ""p"", ""created_at"": ""2025-01-02T00:00:00Z"", ""public_ip"": ""192.0.2.2"",
          ""ports"": { ""gameport"": { ""external"": 40002 } }, ""slots"": [ { ""name"": ""s"", ""seats"": 3 } ] },
        { ""request_id"": ""c"", ""policy_name"": ""q"", ""created_at"": ""2025-01-03T00:00:00Z"", ""public_ip"": ""192.0.2.3"",
          ""ports"": { ""gameport"": { ""external"": 40003 } }, ""slots"": [ { ""name"": ""s"", ""seats"": 2 } ] } ]";

    readonly string file = Path.GetTempFileName();
    readonly WebApplication service;
    readonly EdgeGapServerBrowser browser;
    object reply;
    string failure;

    public Part003ServersTests()
    {
        File.WriteAllText(file, Instances);
        // Port 0 lets the OS choose a free port. The real base URL is read back from service.Urls,
        // with a slash appended.
        service = BrowserService.Start(new[] { "--port", "0", "--token", Token, "--instances", file });
        browser = Spawn<EdgeGapServerBrowser>("browser", b =>
        {
            b.ServerBrowserBaseUrl = service.Urls.First() + "/";
            b.ServerBrowserClientToken = Token;
            b.PolicyName = "q";
        });
        browser.OnMultiplayerStatusChecked += v => reply = v;
        browser.OnServerCoordinatesResolved += (ip, port) => reply = ip + ":" + port;
        browser.OnServerInstancesReceived += r => reply = r;
        browser.OnServerInstanceReceived += r => reply = r;
        browser.OnSeatReservationSuccessful += id => reply = id;
        browser.OnServerResolutionFailed += m => failure = m;
        browser.OnServerInstancesRequestFailed += m => failure = m;
        browser.OnServerInstanceRequestFailed += m => failure = m;
        browser.OnSeatReservationFailed += m => failure = m;
    }

    void IDisposable.Dispose()
    {
        service.StopAsync().Wait();
        File.Delete(file);
        Dispose();
    }

    /// <summary>Makes the call and plays frames until one of the browser's events has answered.</summary>
    object Send(Action call)
    {
        reply = null;
        failure = null;
        call();
        // The deadline is checked on each pass, and the 2 ms sleep between frames gives the
        // service's replies time to arrive.
        for (var until = DateTime.UtcNow.AddSeconds(15); reply == null && failure == null; Thread.Sleep(2))
        {
            Assert.True(DateTime.UtcNow < until, "no event in time");
            Engine.RunFrames(1);
        }
        return reply;
    }

    [Fact]
    public void AvailabilityFollowsTheMonitorAndGatesEveryCall()
    {
        // Before any availability check, every request is refused with this message and no success
        // event fires.
        const string refused = "Server browser is currently not available";
        Assert.Null(Send(() => browser.RequestServerCoordinates("p1")));
        Assert.Equal(refused, failure);
        Assert.Null(Send(() => browser.ListServerInstances()));
        Assert.Equal(refused, failure);
        Assert.Null(Send(() => browser.GetServerInstance("a")));
        Assert.Equal(refused, failure);
        Assert.Null(Send(() => browser.ReserveServerSeat("a", "s", "p1")));
        Assert.Equal(refused, failure);

        Assert.Equal(true, Send(browser.CheckMultiplayerAvailability));
        Assert.True(browser.IsMultiplayerAvailable);

        // A wrong token makes the check answer false and clears availability.
        browser.ServerBrowserClientToken = "wrong";
        Assert.Equal(false, Send(browser.CheckMultiplayerAvailability));
        Assert.False(browser.IsMultiplayerAvailable);

        // Binding port 0 and stopping the listener yields a port that nothing listens on. The
        // token is restored first, so the unreachable URL is the only cause of the false result.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        browser.ServerBrowserClientToken = Token;
        browser.ServerBrowserBaseUrl = "http://127.0.0.1:" + closedPort;
        Assert.Equal(false, Send(browser.CheckMultiplayerAvailability));
    }

    [Fact]
    public void ReservationResolvesAServerOfThePolicy()
    {
        Send(browser.CheckMultiplayerAvailability);
        // A player id of only whitespace is rejected before any request.
        Assert.Null(Send(() => browser.RequestServerCoordinates(" ")));
        Assert.Equal("Cannot reserve server without a player ID.", failure);

        // c alone runs policy q.
        Assert.Equal("192.0.2.3:40003", Send(() => browser.RequestServerCoordinates("p1")));
    }

    [Fact]
    public void ListClampsTheLimitAndSendsFilterAndOrder()
    {
        Send(browser.CheckMultiplayerAvailability);
        // A limit of 0 is clamped to one a page.
        var page = (EdgeGapServerInstanceListResponse)Send(() => browser.ListServerInstances(null, 0));
        Assert.Equal(1, page.pagination.page_size);

        // 500 is clamped to 100, which the service takes.
        var list = (EdgeGapServerInstanceListResponse)Send(() => browser.ListServerInstances(null, 500, "total_joinable_seats ge 2", "request_id desc"));
        Assert.Equal(new[] { "c", "b" }, list.items.Select(i => i.request_id));
        Assert.Equal(3, list.items[1].total_available_seats);
        Assert.Equal(100, list.pagination.page_size);
    }

    [Fact]
    public void ReadAndSeatReservationParseRepliesAndReadFailsOnUnknownId()
    {
        Send(browser.CheckMultiplayerAvailability);
        var read = (EdgeGapServerInstanceReadResponse)Send(() => browser.GetServerInstance("a"));
        Assert.Equal("192.0.2.1", read.server.public_ip);
        Assert.Equal(40001, read.server.ports.gameport.external);
        Assert.Equal("Oslo", read.server.location.city);
        Assert.Equal("s", read.slots.Single().name);
        Assert.Equal(1, read.slots[0].available_seats);

        // A successful reservation reports the instance's request id.
        Assert.Equal("a", Send(() => browser.ReserveServerSeat("a", "s", "p1")));
        Assert.Null(Send(() => browser.GetServerInstance("zzz")));
        Assert.Contains("not found", failure);
    }
}
