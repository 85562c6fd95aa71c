/*
 * Checks the installation telemetry pieces that need no registry. It covers parsing the details
 * from arguments and building request URLs per source environment. It also covers sending GET
 * requests with the user agent to a local HTTP listener, and turning an uninstall event into XML.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace DSAInstallerCore.Tests
{
    public class TelemetryTests
    {
        private readonly InstallationTelemetryController _controller = new InstallationTelemetryController(new LoggingHelper());

        [Fact]
        public void GetDetailsFromCommandLine_ReadsTheDetailsInAnyCase()
        {
            // Names and values are matched regardless of case, so dsasourceenvironment=qa still
            // yields Qa.
            var details = _controller.GetDetailsFromCommandLine("-q dsasourceenvironment=qa DSAINVOKEDPROGRAMNAME=dsauninstaller DsaRequestInitiator=USER");

            Assert.Equal(SourceEnvironment.Qa, details.SourceEnvironment);
            Assert.Equal(TelemetryInvokedProgramName.DsaUninstaller, details.InvokedProgramName);
            Assert.Equal(TelemetryRequestInitiator.User, details.RequestInitiator);
        }

        [Fact]
        public void GetDetailsFromArgs_PassesOverAnUnknownValue()
        {
            // An unknown value leaves that detail null without stopping the other arguments from
            // being read.
            var details = _controller.GetDetailsFromArgs(new[] { "DsaSourceEnvironment=Nowhere", "DsaRequestInitiator=User" });

            Assert.Null(details.SourceEnvironment);
            Assert.Equal(TelemetryRequestInitiator.User, details.RequestInitiator);
        }

        [Fact]
        public void CommandLineArgs_ParseBackToTheSameDetails()
        {
            var details = new InstallationTelemetryDetails(SourceEnvironment.Staging, TelemetryInvokedProgramName.DsaUninstaller, TelemetryRequestInitiator.User);
            // Only the three details are compared after the round trip; the added filter is not
            // checked.
            details.CallingProcessIdFilters.Add(12);

            var parsed = _controller.GetDetailsFromCommandLine(details.CommandLineArgs);

            Assert.Equal(details.SourceEnvironment, parsed.SourceEnvironment);
            Assert.Equal(details.InvokedProgramName, parsed.InvokedProgramName);
            Assert.Equal(details.RequestInitiator, parsed.RequestInitiator);
        }

        /// <summary>
        /// A null source environment selects the same base as Production, and Staging maps to the
        /// preprod host.
        /// </summary>
        [Theory]
        [InlineData(null, "https://telemetry.example/v2")]
        [InlineData(SourceEnvironment.Dev, "https://telemetry-dev.example/v2")]
        [InlineData(SourceEnvironment.Qa, "https://telemetry-qa.example/v2")]
        [InlineData(SourceEnvironment.Staging, "https://telemetry-preprod.example/v2")]
        public void GetRequest_StartsWithTheBaseOfTheSourceEnvironment(SourceEnvironment? sourceEnvironment, string requestBase)
        {
            Assert.Equal($"{requestBase}/uninstaller/success",
                _controller.GetRequest(TelemetryResource.Uninstaller, TelemetryAction.Success, sourceEnvironment).ToString());
        }

        [Fact]
        public void GetRequest_AppendsToVersionResultAndDetailOnlyWhenGiven()
        {
            const string request = "https://telemetry.example/v2/uninstaller/error";

            // Version, result and detail are appended in that order as path segments.
            Assert.Equal($"{request}/2.0/-1/detail",
                _controller.GetRequest(TelemetryResource.Uninstaller, TelemetryAction.Error, SourceEnvironment.Production, "2.0", "-1", "detail").ToString());
            // With only a result given, just that segment is added.
            Assert.Equal($"{request}/-1",
                _controller.GetRequest(TelemetryResource.Uninstaller, TelemetryAction.Error, SourceEnvironment.Production, result: "-1").ToString());
            // A detail without a result is dropped, which leaves the bare request.
            Assert.Equal(request,
                _controller.GetRequest(TelemetryResource.Uninstaller, TelemetryAction.Error, SourceEnvironment.Production, resultDetail: "detail").ToString());
        }

        [Fact]
        public async Task SendGetRequest_FailsWhileNoUserAgentIsSet()
        {
            using var listener = new TelemetryListener(200);

            // A controller that never had SetUserAgent called returns false, and the empty
            // UserAgents list shows that no request reached the listener.
            Assert.False(await new TelemetryNetworkController(new LoggingHelper()).SendGetRequest(listener.Uri));
            Assert.Empty(listener.UserAgents);
        }

        [Fact]
        public async Task SendGetRequest_CarriesTheUserAgent_AndSucceedsOn200()
        {
            using var listener = new TelemetryListener(200);

            Assert.True(await CreateNetworkController().SendGetRequest(listener.Uri));
            // The user agent is the program name, a slash and the version. Then come, in
            // parentheses and slash-separated, the invoked program and initiator in lowercase, the
            // 4.5.6 version and the installation id.
            Assert.Equal("DSAUninstaller/1.2.3 (dsauninstaller/user/4.5.6/3f2c1a9e-0000-4000-8000-000000000001)", Assert.Single(listener.UserAgents));
        }

        [Fact]
        public async Task SendGetRequest_FailsOn404_AndGoesOnToTheNextClientOn5xx()
        {
            using (var notFound = new TelemetryListener(404, 200))
            {
                // A 404 fails at once: only one request is seen, even though the listener would
                // answer 200 next.
                Assert.False(await CreateNetworkController().SendGetRequest(notFound.Uri));
                Assert.Single(notFound.UserAgents);
            }

            using (var serverError = new TelemetryListener(503, 200))
            {
                // A 503 leads to a second request, which gets the 200, so two user agents are
                // recorded.
                Assert.True(await CreateNetworkController().SendGetRequest(serverError.Uri));
                Assert.Equal(2, serverError.UserAgents.Count);
            }
        }

        [Fact]
        public void ConvertTelemetryObjectToEventSafeXml_WritesTheUninstallEvent()
        {
            XNamespace ns = "https://www.vendor.example";
            // The %1 in the result and a version longer than 20 characters exercise the escaping
            // and the cut checked below.
            var telemetryEvent = new TelemetryEventAppUninstall("-1/failed %1", TelemetryInstallerType.Uninstaller, "1.2.3.4-abcdefghijklmnopq");

            var root = XElement.Parse(TelemetryController.ConvertTelemetryObjectToEventSafeXml(telemetryEvent));

            Assert.Equal(ns + "DSAAppUninstallEvent", root.Name);
            // %1 comes back as $1.
            Assert.Equal("-1/failed $1", root.Element(ns + "Result").Value);
            // Source holds the installer type as its integer value.
            Assert.Equal(((int)TelemetryInstallerType.Uninstaller).ToString(), root.Element(ns + "Source").Value);
            Assert.Equal("1.2.3.4-abcdefghijkl", root.Element(ns + "DSAVersion").Value);
        }

        private static TelemetryNetworkController CreateNetworkController()
        {
            var networkController = new TelemetryNetworkController(new LoggingHelper());
            networkController.SetUserAgent(InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DsaUninstaller, "1.2.3",
                "3f2c1a9e-0000-4000-8000-000000000001", TelemetryInvokedProgramName.DsaUninstaller, TelemetryRequestInitiator.User, "4.5.6"));
            return networkController;
        }

        /// <summary>
        /// A telemetry server on 127.0.0.1 that answers with the given status codes in turn and keeps the user agents it saw.
        /// </summary>
        private sealed class TelemetryListener : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Written by the serving task under a lock on the list itself.
            /// </summary>
            public List<string> UserAgents { get; } = new List<string>();
            public Uri Uri { get; }

            public TelemetryListener(params int[] statusCodes)
            {
                // Binding a TcpListener to port 0 lets the OS pick a free loopback port, which is
                // read and then released for the HttpListener to take.
                var portFinder = new TcpListener(IPAddress.Loopback, 0);
                portFinder.Start();
                int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
                portFinder.Stop();

                Uri = new Uri($"http://127.0.0.1:{port}/v2/uninstaller/success");
                // HttpListener prefixes must end with a slash; this one covers every path on the
                // port.
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                // Serves one request per status code, in the order given, then stops accepting;
                // the task is not awaited.
                _ = Task.Run(async () =>
                {
                    foreach (int statusCode in statusCodes)
                    {
                        var context = await _listener.GetContextAsync();
                        lock (UserAgents)
                        {
                            UserAgents.Add(context.Request.UserAgent);
                        }
                        context.Response.StatusCode = statusCode;
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
