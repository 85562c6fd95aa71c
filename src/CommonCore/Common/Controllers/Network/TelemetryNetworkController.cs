/*
 * Sends telemetry GET requests over HTTP, falling back across an ordered list of HttpClient
 * instances when a failure looks proxy-related. The constructor first applies process-wide
 * ServicePointManager certificate and protocol settings, if no validation callback is already
 * installed, and then builds up to three clients in fallback order. SetUserAgent must succeed
 * before sending; it stamps the same User-Agent headers on every client, and SendGetRequest
 * refuses to send until a user agent is set. SendGetRequest reports the outcome as a bool and logs
 * failures rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Network;
using Intel.DSA.Common.Helpers;
using Intel.DSA.Common.Models;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    public class TelemetryNetworkController
    {
        /// <summary>
        /// Milliseconds; used as the Timeout of every client, so each attempt is limited to 5
        /// seconds.
        /// </summary>
        private const int RESPONSE_TIMEOUT = 5000;

        private readonly ILogging _logging;
        /// <summary>
        /// Ordered fallback list built once in the constructor; it holds fewer than three clients
        /// if some failed to construct.
        /// </summary>
        private readonly List<HttpClient> _httpClients;
        private UserAgent? _userAgent;

        /// <summary>
        /// Security setup runs before the clients are created.
        /// </summary>
        public TelemetryNetworkController(ILogging logging)
        {
            if (logging == null)
            {
                throw new ArgumentNullException(nameof(logging));
            }

            _logging = logging;
            InitializeSecurity();
            _httpClients = InitializeHttpClients();
        }

        public UserAgent? GetUserAgent()
        {
            return _userAgent;
        }

        /// <summary>
        /// Succeeds only once: later calls return false and leave the headers unchanged, so the
        /// shared clients never get duplicate User-Agent entries. Both the program product token
        /// and the comment are added to each client's default headers.
        /// </summary>
        public bool SetUserAgent(UserAgent userAgent)
        {
            if (_userAgent != null)
            {
                return false;
            }

            _userAgent = userAgent;

            ProductInfoHeaderValue programUserAgent = new ProductInfoHeaderValue(_userAgent.ProgramName,
                _userAgent.ProgramVersion);
            ProductInfoHeaderValue commentUserAgent = new ProductInfoHeaderValue(_userAgent.Comment);

            foreach (HttpClient httpClient in _httpClients)
            {
                httpClient.DefaultRequestHeaders.UserAgent.Add(programUserAgent);
                httpClient.DefaultRequestHeaders.UserAgent.Add(commentUserAgent);
            }

            return true;
        }

        /// <summary>
        /// Tries each client in order and returns true at the first successful response. A
        /// proxy-like HttpRequestException moves on to the next client. A no-internet error is
        /// rethrown as NoInternetException and any other HttpRequestException is rethrown, and the
        /// outer handler below catches both, so the method returns false instead of propagating.
        /// Example: if the first client fails with a proxy error and the second gets 200, the
        /// result is true.
        /// </summary>
        public async Task<bool> SendGetRequest(Uri requestUri)
        {
            try
            {
                // Currently this is just used in Uninstaller for send telemetry.
                // The user agent may not be initialized.
                if (_userAgent == null)
                {
                    _logging.TraceError($"User agent not set for {requestUri}", GetType(), nameof(SendGetRequest));
                    return false;
                }

                foreach (HttpClient httpClient in _httpClients)
                {
                    try
                    {
                        await SendGetRequestAsync(httpClient, requestUri);
                        return true;
                    }
                    catch (HttpRequestException ex)
                    {
                        if (NetworkHelpers.IsNoInternetException(ex))
                        {
                            throw new NoInternetException(requestUri.ToString(), ex.InnerException);
                        }

                        if (!NetworkHelpers.IsPossibleProxyError(ex))
                        {
                            throw;
                        }

                        _logging.TraceError($"Failed to send request to {requestUri}. Trying next HttpClient.", ex,
                            GetType(), nameof(SendGetRequest));
                    }
                }

                // Reached when every client failed with a proxy-like error, or when the client
                // list is empty.
                _logging.TraceError($"All HttpClients failed to send HEAD request to {requestUri}", GetType(),
                    nameof(SendGetRequest));
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient timeouts surface as TaskCanceledException; catching it here ends the
                // attempt without trying the remaining clients.
                _logging.TraceWarning($"TaskCanceledException while sending HEAD request to {requestUri}", ex,
                    GetType(), nameof(SendGetRequest));
            }
            catch (Exception ex)
            {
                _logging.TraceError($"Failed to send HEAD request to {requestUri}", ex, GetType(), nameof(SendGetRequest));
            }

            return false;
        }

        /// <summary>
        /// Changes ServicePointManager settings for the whole process, so other HTTP code is
        /// affected too. The protocol is limited to TLS 1.2 only when the callback is also
        /// installed here.
        /// </summary>
        private void InitializeSecurity()
        {
            // There could be a scenario where something that the DSA performs HTTP work depends on sets this.
            // If so, we don't want to overwrite it and possibly break the whole app.
            // But if not, we need to make sure we set it so the DSA validates server certificates and uses TLS 1.2 for its HTTP communications.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;

                // reference https://stackoverflow.com/questions/28286086/default-securityprotocol-in-net-4-5

                // SSLv3 (enum value 48) has been deliberately disabled because of the known POODLE attack which affects all block cipher suites under SSLv3.
                // Reference: https://connect.microsoft.com/VisualStudio/feedback/details/1530982/sslv3-should-be-disabled-in-net-4-5-0-default
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// Accepts the certificate when there are no policy errors. Otherwise it logs the errors
        /// along with an endpoint taken from the sender, and the outcome then depends on the source
        /// environment read from the telemetry settings.
        /// </summary>
        private bool RemoteServerCertificateValidationCallback(object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = false;
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                isOk = true;
            }

            if (!isOk)
            {
                string dsaEndpoint = string.Empty;
                // The sender may be a host string or an HttpWebRequest; for any other type the
                // endpoint stays empty in the log.
                switch (sender)
                {
                    case string stringSender:
                        dsaEndpoint = stringSender;
                        break;
                    case HttpWebRequest webRequestSender:
                        dsaEndpoint = webRequestSender.RequestUri.Host;
                        break;
                }
                
                _logging.TraceError(
                    $"Server certificate validation failed ({sslPolicyErrors}) for {dsaEndpoint}",
                    typeof (TelemetryNetworkController), nameof (RemoteServerCertificateValidationCallback));
                
                ISettingsRead settings = new TelemetrySettingsReadController(_logging, new RegistryController());
                if (settings.GetSourceEnvironment() == SourceEnvironment.Dev)
                {
                    return true;
                }
            }
            return isOk;
        }

        /// <summary>
        /// Each client is created in its own try block, so one failure does not stop the others.
        /// The order set here is the order SendGetRequest tries them: dynamic proxy with no server
        /// credentials, dynamic proxy with default network credentials, then a plain client.
        /// </summary>
        private List<HttpClient> InitializeHttpClients()
        {
            List<HttpClient> httpClients = new List<HttpClient>();
            try
            {
                httpClients.Add(CreateDynamicHttpClient(null));
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to create http client with no credentials + dynamic proxy", ex, GetType(), nameof(InitializeHttpClients));
            }

            try
            {
                httpClients.Add(CreateDynamicHttpClient(CredentialCache.DefaultNetworkCredentials));
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to create http client with default credentials + dynamic proxy", ex, GetType(), nameof(InitializeHttpClients));
            }

            try
            {
                httpClients.Add(CreateHttpClient());
            }
            catch (Exception ex)
            {
                _logging.TraceError("Failed to create fallback http client", ex, GetType(), nameof(InitializeHttpClients));
            }

            return httpClients;
        }

        /// <summary>
        /// The proxy always authenticates with the default credentials. The credentials argument,
        /// when given, is set on the handler for the target server instead.
        /// </summary>
        private static HttpClient CreateDynamicHttpClient(ICredentials? credentials)
        {
            DynamicProxy proxy = new()
            {
                Credentials = CredentialCache.DefaultCredentials
            };

            HttpClientHandler httpClientHandler = new()
            {
                Proxy = proxy,
                UseProxy = true
            };

            if (credentials != null)
            {
                httpClientHandler.Credentials = credentials;
            }

            HttpClient httpClient = new(httpClientHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT)
            };

            return httpClient;
        }

        /// <summary>
        /// Uses no custom handler, so proxy behaviour follows HttpClient's default handler
        /// settings.
        /// </summary>
        private static HttpClient CreateHttpClient()
        {
            HttpClient httpClient = new()
            {
                Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT)
            };

            return httpClient;
        }

        /// <summary>
        /// The log strings are built only after the response arrives, so a failure inside SendAsync
        /// throws before anything is logged. Once a response is received, the finally block logs
        /// the request and response whether or not the status is a success. Example: a 404 logs
        /// response data "404", then EnsureSuccessStatusCode throws, and the exception is passed
        /// with the code to NetworkHelpers.AddStatusCode before being rethrown to SendGetRequest.
        /// </summary>
        private async Task SendGetRequestAsync(HttpClient httpClient, Uri requestUri)
        {
            using HttpResponseMessage response = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, requestUri));
            string requestLogMessage = $"Request - Url: {requestUri};UserAgent: {httpClient.DefaultRequestHeaders.UserAgent};Verb: GET";
            string responseLogMessage =
                $"Response - Url: {requestUri};X-DSA-Version: {NetworkHelpers.GetCustomResponseHeaderNoExceptions(response.Headers, "X-DSA-Version")}";
            string responseLogData = ((int) response.StatusCode).ToString();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException exception)
            {
                NetworkHelpers.AddStatusCode(exception, (int)response.StatusCode);
                throw;
            }
            finally
            {
                _logging.TraceInformation(requestLogMessage, GetType(), nameof(SendGetRequestAsync));
                _logging.TraceInformation(responseLogMessage, responseLogData, GetType(), nameof(SendGetRequestAsync));
            }
        }
    }
}
