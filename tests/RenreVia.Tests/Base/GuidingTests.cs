/*
 * Drives the guiding code over real loopback sockets and a recording proxy. A local JSON-RPC
 * server answers one request per line and sends events, so Phd2Api can be taken through connect,
 * guide, dither, settle and stop. A raw socket server checks that PortMessageTransfer passes over
 * a reply that arrives late. A RealProxy for IST4GuideControl records the pulses ST4MountProxy
 * sends. The class is in the Registry collection, so xUnit does not run it in parallel with other
 * tests in that collection, since it changes the shared guiding settings.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RenreVia.Base;
using RenreVia.Base.Guiding;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.SimpleSettings;
using Xunit;

namespace RenreVia.Tests.Base
{
    [Collection("Registry")]
    public class GuidingTests
    {
        /// <summary>
        /// A plain PHD2 stand-in on 127.0.0.1: answers the JSON-RPC methods one per line and sends
        /// the events PHD2 sends for them.
        /// </summary>
        private sealed class Phd2StandIn : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Port reads back once the listener has
            /// started.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Only set_connected sets this, so get_connected answers false first and true after,
            /// which gives the two get_connected calls in the expected request order.
            /// </summary>
            private bool _hardwareConnected;
            /// <summary>
            /// Serve adds to this while the test thread reads it, hence a concurrent queue; entries
            /// keep arrival order.
            /// </summary>
            public readonly ConcurrentQueue<JObject> Requests = new ConcurrentQueue<JObject>();
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public Phd2StandIn()
            {
                _listener.Start();
                // Serve accepts a single client and is not awaited, so an exception inside it is
                // not observed by the test.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                using (var client = await _listener.AcceptTcpClientAsync())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("{\"Event\":\"Version\",\"PHDVersion\":\"2.6\",\"MsgVersion\":1}");
                    // The state comes a little after the connection: until then the client's state is Unknown.
                    await Task.Delay(300);
                    // The state line comes in two pieces, as a line cut between two reads.
                    writer.Write("{\"Event\":\"AppState\",");
                    await Task.Delay(100);
                    writer.WriteLine("\"State\":\"Stopped\"}");
                    string line;
                    // ReadLineAsync returns null once the client closes, which ends the loop and
                    // disposes the connection.
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        var request = JObject.Parse(line);
                        Requests.Enqueue(request);
                        var method = (string)request["method"];
                        // A method without a case below gets result 0 and no events.
                        JToken result = 0;
                        var events = new string[0];
                        switch (method)
                        {
                            case "get_connected": result = _hardwareConnected; break;
                            case "set_connected": _hardwareConnected = true; break;
                            case "loop": events = new[] { "{\"Event\":\"LoopingExposures\",\"Frame\":1}" }; break;
                            // A null lock position is answered here; in the expected order below,
                            // find_star follows it.
                            case "get_lock_position": result = JValue.CreateNull(); break;
                            case "find_star": result = new JArray(10.0, 20.0); break;
                            case "guide": events = new[] { "{\"Event\":\"StartGuiding\"}", "{\"Event\":\"GuideStep\",\"Frame\":2,\"dx\":0.1}" }; break;
                            case "dither":
                                events = new[] { "{\"Event\":\"SettleBegin\"}", "{\"Event\":\"Settling\",\"Distance\":1.234,\"Time\":3.5,\"SettleTime\":10}", "{\"Event\":\"SettleDone\",\"Status\":0}" };
                                break;
                            case "stop_capture": events = new[] { "{\"Event\":\"LoopingExposuresStopped\"}" }; break;
                        }
                        // The reply echoes the request id and is written on one line, with no
                        // indentation, before any of the method's events.
                        writer.WriteLine(new JObject { ["jsonrpc"] = "2.0", ["result"] = result, ["id"] = request["id"] }.ToString(Newtonsoft.Json.Formatting.None));
                        foreach (var e in events)
                            writer.WriteLine(e);
                    }
                }
            }

            /// <summary>
            /// Stopping the listener frees the port; it does not close a connection already
            /// accepted.
            /// </summary>
            public void Dispose() => _listener.Stop();
        }

        /// <summary>
        /// Polls for up to 10 seconds and returns false on timeout, which the asserts turn into
        /// failures.
        /// </summary>
        private static bool WaitFor(Func<bool> condition) => SpinWait.SpinUntil(condition, 10000);

        [Fact]
        public async Task Phd2ConnectsGuidesDithersAndSettlesThroughTheSettingsAddress()
        {
            var settings = SimpleSettings<GuidingSettings>.Instance;
            // The settings are a shared singleton, so the old address is kept here and put back in
            // the finally block.
            var (host, port) = (settings.PHD2Host, settings.PHD2Port);
            using (var phd2 = new Phd2StandIn())
            {
                settings.PHD2Host = "127.0.0.1";
                settings.PHD2Port = phd2.Port;
                try
                {
                    using (var api = new Phd2Api())
                    {
                        Assert.True(api.Connect());
                        Assert.True(await api.EnsureGuiding(CancellationToken.None));
                        Assert.Equal(GuideState.Guiding, api.State);

                        // These arguments go out as [3.0, false, {pixels 1.5, time 2.0, timeout
                        // 30.0}], as the params check below shows.
                        api.Dither(3, false, 1.5f, 2, 30);
                        Assert.True(WaitFor(() => api.SettleState == SettleState.Settled));
                        // Built from the Settling event: Distance 1.234 is shown as 1.2px, and
                        // Time 3.5 with SettleTime 10 as 3.5/10.0s.
                        Assert.Equal("1.2px for 3.5/10.0s", api.SettlingInfo);
                        var dither = phd2.Requests.Single(r => (string)r["method"] == "dither");
                        Assert.Equal("[3.0,false,{\"pixels\":1.5,\"time\":2.0,\"timeout\":30.0}]", dither["params"].ToString(Newtonsoft.Json.Formatting.None));

                        Assert.True(await api.StopGuiding(CancellationToken.None));
                        Assert.True(WaitFor(() => api.State == GuideState.Stopped));
                        api.Disconnect();
                        Assert.False(api.IsConnected);
                    }
                    // get_connected answers false, so set_connected follows and get_connected is
                    // asked again; then looping starts, the null lock position leads to find_star,
                    // and guide, dither and stop_capture follow.
                    Assert.Equal(new[] { "get_connected", "set_connected", "get_connected", "loop", "get_lock_position", "find_star", "guide", "dither", "stop_capture" },
                        phd2.Requests.Select(r => (string)r["method"]));
                }
                finally
                {
                    settings.PHD2Host = host;
                    settings.PHD2Port = port;
                }
            }
        }

        [Fact]
        public void AReplyThatComesAfterItsRequestTimedOutIsNotTakenForTheNextRequest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The first request is answered only once the second has come.
                Task.Run(async () =>
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                    {
                        // The first reply is held back until the second request has arrived, so it
                        // only comes after the first request has timed out.
                        var first = await reader.ReadLineAsync();
                        var second = await reader.ReadLineAsync();
                        writer.WriteLine("reply to " + first);
                        writer.WriteLine("reply to " + second);
                        // One more read keeps the connection open until the client closes it.
                        await reader.ReadLineAsync();
                    }
                });
                using (var transfer = new PortMessageTransfer("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
                {
                    Assert.True(transfer.Connect());
                    // With a 200 ms timeout no reply has come yet, since the server still waits
                    // for the second line, so the result is null.
                    Assert.Null(transfer.SendMessage("first", 200));
                    // The late "reply to first" arrives ahead of this one and must not be returned
                    // for the second request.
                    Assert.Equal("reply to second", transfer.SendMessage("second"));
                }
            }
            finally { listener.Stop(); }
        }

        /// <summary>
        /// The camera's guide port: records GuideOn and GuideOff.
        /// </summary>
        private class GuidePort : RealProxy
        {
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
            /// <summary>
            /// Built for IST4GuideControl, so the transparent proxy can be cast to that interface.
            /// </summary>
            public GuidePort() : base(typeof(IST4GuideControl)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "GuideOn" || call.MethodName == "GuideOff")
                    Calls.Enqueue(call.MethodName + string.Concat(call.InArgs.Select(a => " " + a)));
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                // A value-type return gets its default and a void or reference return gets null,
                // so other members of the interface can be called without failing.
                var answer = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ST4MountProxyPulsesAndMovesThroughTheGuidePort()
        {
            var port = new GuidePort();
            using (var mount = new ST4MountProxy((IST4GuideControl)port.GetTransparentProxy()))
            {
                mount.PulseGuide(GuideDirection.North, 250);
                Assert.Contains("GuideOn North 250", port.Calls);
                // A move at rate -1.5 on axis 0 is awaited as repeated "GuideOn East 100" calls,
                // so at least two must appear.
                mount.MoveAxis(0, -1.5);
                Assert.True(WaitFor(() => port.Calls.Count(c => c == "GuideOn East 100") >= 2));
                // Rate 0 must end the motion with a GuideOff as the latest call.
                mount.MoveAxis(0, 0);
                Assert.True(WaitFor(() => port.Calls.Last() == "GuideOff"));
                mount.MoveAxis(0, -1.5);
                Assert.True(WaitFor(() => port.Calls.Last() == "GuideOn East 100"));
                // The 300 ms wait gives any running pulse loop time to add a call; GuideOff must
                // still be last, so no pulse follows the stop.
                mount.Stop();
                Thread.Sleep(300);
                Assert.Equal("GuideOff", port.Calls.Last());
            }
        }
    }
}
