/*
 * Starts the local server-browser service from instances.json beside the program on a free port.
 * It points an EdgeGapServerBrowser at the service's first URL with the same client token, then
 * drives the browser through a series of requests. Every result and failure event sets the shared
 * done flag. Step clears the flag, issues one call and runs frames until the flag is set or 20
 * seconds pass. The list step stores the next cursor for the following page request, and the
 * service is stopped in the finally block even if a step throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using ServerBrowserService;
using UnityEngine;

/// <summary>
/// EdgeGapServerBrowser against the local server-browser replacement (stubs/ServerBrowserService), started on a free
/// loopback port with its three instances: availability, the list filtered and ordered, one instance read, a seat
/// reserved, a reservation resolved.
/// </summary>
public static class ServersScene
{
    public static void Run()
    {
        const string token = "local-client-token";
        string instances = Path.Combine(AppContext.BaseDirectory, "instances.json");
        // Port 0 lets the service pick a free port, which is read back from service.Urls below;
        // the same token is given to the browser.
        WebApplication service = BrowserService.Start(new[] { "--port", "0", "--token", token, "--instances", instances });
        try
        {
            var go = new GameObject("ServerBrowser");
            var browser = go.AddComponent<EdgeGapServerBrowser>();
            browser.ServerBrowserBaseUrl = service.Urls.First();
            browser.ServerBrowserClientToken = token;
            Console.WriteLine("service: " + browser.ServerBrowserBaseUrl);

            bool done = false;
            string nextCursor = null;
            browser.OnMultiplayerStatusChecked += available => { Console.WriteLine("multiplayer available: " + available); done = true; };
            browser.OnServerInstancesReceived += list =>
            {
                foreach (var item in list.items)
                    Console.WriteLine($"  {item.request_id}: created {item.created_at}, joinable {item.total_joinable_seats}, reserved {item.total_reserved_seats}");
                Console.WriteLine($"  page size {list.pagination.page_size}, count {list.pagination.count}, next cursor '{list.pagination.next_cursor}'");
                nextCursor = list.pagination.next_cursor;
                done = true;
            };
            browser.OnServerInstanceReceived += instance =>
            {
                var server = instance.server;
                Console.WriteLine($"  {instance.request_id} at {server.public_ip}:{server.ports.gameport.external} ({server.ports.gameport.protocol}), " +
                                  $"{server.location.city}, {server.location.country}; joinable {instance.total_joinable_seats}");
                foreach (var slot in instance.slots)
                    Console.WriteLine($"    slot {slot.name}: available {slot.available_seats}, reserved {slot.reserved_seats}");
                done = true;
            };
            browser.OnSeatReservationSuccessful += id => { Console.WriteLine("  seat reserved on " + id); done = true; };
            browser.OnServerCoordinatesResolved += (ip, port) => { Console.WriteLine($"  server resolved: {ip}:{port}"); done = true; };
            browser.OnServerInstancesRequestFailed += Failed;
            browser.OnServerInstanceRequestFailed += Failed;
            browser.OnSeatReservationFailed += Failed;
            browser.OnServerResolutionFailed += Failed;
            // One local handler serves all four failure events. It prints the message and still
            // sets done, so a failed request ends its Step at once instead of waiting out the
            // deadline.
            void Failed(string message) { Console.WriteLine("  failed: " + message); done = true; }

            void Step(string title, Action call)
            {
                Console.WriteLine(title);
                done = false;
                call();
                // Frames run one at a time with a 2 ms sleep between them. The loop exits at the
                // first event or at the 20-second deadline, whichever comes first, so a request
                // that never answers cannot hang the scene.
                for (var until = DateTime.UtcNow.AddSeconds(20); !done && DateTime.UtcNow < until; Thread.Sleep(2)) Engine.RunFrames(1);
            }

            Step("check availability:", browser.CheckMultiplayerAvailability);
            Step("list, joinable seats >= 2, most joinable first, 2 a page:",
                () => browser.ListServerInstances(null, 2, "total_joinable_seats ge 2", "total_joinable_seats desc"));
            // This relies on the cursor saved by the previous step's handler, and repeats the same
            // page size, filter and order.
            Step("next page:", () => browser.ListServerInstances(nextCursor, 2, "total_joinable_seats ge 2", "total_joinable_seats desc"));
            Step("read eu-frankfurt-1:", () => browser.GetServerInstance("eu-frankfurt-1"));
            Step("reserve a seat for player-7 in slot red:", () => browser.ReserveServerSeat("eu-frankfurt-1", "red", "player-7"));
            Step("read eu-frankfurt-1 again:", () => browser.GetServerInstance("eu-frankfurt-1"));
            Step("reserve a server for player-8 (policy " + browser.PolicyName + "):", () => browser.RequestServerCoordinates("player-8"));
            // The instance name is not in the service's list, and whichever event this raises is
            // printed like the others.
            Step("read an unknown instance:", () => browser.GetServerInstance("nowhere-1"));
        }
        finally
        {
            service.StopAsync().Wait();
        }
    }
}
