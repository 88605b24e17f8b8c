/*
 * Tests Mediascope.SendData against a local HttpListener: each test builds a full parameter set,
 * sends it to a free loopback port and inspects the raw URL the listener received. The checks
 * cover lowercased keys, values cut to 50 characters before percent-encoding, empty values left
 * out, values that are not strings, and no request when a required key is missing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TelvoZo;
using Xunit;

namespace TelvoZo.Tests
{
    public class MediascopeTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS choose an unused loopback port, which is read back and
        /// released for the HttpListener.
        /// </summary>
        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        static Dictionary<string, dynamic> EventParams()
        {
            return new Dictionary<string, dynamic>
            {
                {"CID", new string('c', 60)}, {"URLC", "http://tv/ch 1"}, {"TYP", "1"}, {"TMS", "tms"},
                {"UIDC", "2"}, {"UIDT", "3"}, {"UID", "uid"}, {"HID", ""}, {"APPN", "a b&c"}, {"APPV", "1.0"},
                {"OS", "Windows 10"}, {"IDC", "1"}, {"IDLC", "15"}, {"VER", "1"}, {"MEDIA", "Первый"},
                {"TYPE", "1"}, {"VIEW", 1}, {"FTS", "1700000000"}, {"DVID", "1"}, {"DVT", "pc"}, {"DVI", "7"},
            };
        }

        /// <summary>
        /// Returns the path and query the listener saw, or null when no request arrives within
        /// three seconds.
        /// </summary>
        static async Task<string> Send(Dictionary<string, dynamic> parameters)
        {
            int port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var received = listener.GetContextAsync();
            new Mediascope().SendData($"http://127.0.0.1:{port}/ping?ver=1", parameters);
            if (await Task.WhenAny(received, Task.Delay(3000)) != received) return null;
            var context = await received;
            string query = context.Request.RawUrl;
            context.Response.StatusCode = 200;
            context.Response.Close();
            return query;
        }

        [Fact]
        public async Task SendData_BuildsTheRequestFromTheValidatedParameters()
        {
            string query = await Send(EventParams());

            Assert.NotNull(query);
            Assert.StartsWith("/ping?ver=1&", query);
            // CID has 60 characters; only the first 50 reach the query.
            Assert.Contains("&cid=" + new string('c', 50) + "&", query);
            Assert.DoesNotContain(new string('c', 51), query);
            Assert.Contains("&appn=a%20b%26c", query);
            Assert.Contains("&urlc=http%3A%2F%2Ftv%2Fch%201", query);
            Assert.Contains("&view=1", query);
            // HID is empty in EventParams, so its key must not appear.
            Assert.DoesNotContain("hid=", query);
            Assert.DoesNotContain("CID=", query);
        }

        [Fact]
        public async Task SendData_CutsBeforeEncoding_AndKeepsValuesThatAreNotText()
        {
            var parameters = EventParams();
            parameters["OS"] = "Windows 10 " + new string('x', 60);
            parameters["IDLC"] = 15;

            string query = await Send(parameters);

            // The value is cut to 50 characters before encoding ("Windows 10 " is 11, plus 39 x),
            // so escape sequences do not count toward the limit.
            Assert.Contains("&os=Windows%2010%20" + new string('x', 39) + "&", query);
            Assert.Contains("&idlc=15&", query);
        }

        [Fact]
        public async Task SendData_WithoutARequiredKey_SendsNothing()
        {
            var parameters = EventParams();
            parameters.Remove("CID");

            Assert.Null(await Send(parameters));
        }
    }
}
