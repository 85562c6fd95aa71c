/*
 * Reads a named HTTP response header, either throwing or returning null when it is absent, and
 * classifies HttpRequestException instances as a lost connection or a possible proxy problem. A
 * status code travels in the exception's Data dictionary: AddStatusCode stores it under
 * "StatusCode" and IsPossibleProxyError reads it back. So the code must be added before
 * classification, or any failure, 4xx included, counts as a proxy error.
 */
using Intel.DSA.Common.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace Intel.DSA.Common.Helpers
{
    public static class NetworkHelpers
    {
        public static string GetCustomResponseHeader(HttpResponseHeaders headers, string headerName)
        {
            try
            {
                // GetValues throws InvalidOperationException when the header is absent, and the
                // catch below turns that into MissingHeaderException carrying the header name.
                // When there are several values, only the first is returned.
                var headerValues = headers.GetValues(headerName).ToList();
                if (headerValues.Count == 0)
                    throw new MissingHeaderException(headerName);

                return headerValues.First();
            }
            catch (InvalidOperationException ex)
            {
                throw new MissingHeaderException(headerName, ex);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any exception, including a missing header or null headers, becomes null here.
        /// </summary>
        public static string GetCustomResponseHeaderNoExceptions(HttpResponseHeaders headers, string headerName)
        {
            try
            {
                return GetCustomResponseHeader(headers, headerName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsNoInternetException(Exception ex)
        {
            // First test: an HttpRequestException wrapping a WebException whose status is a
            // connect, name-resolution, timeout, send, receive or closed-connection failure.
            if (ex is System.Net.Http.HttpRequestException httpEx
                && httpEx.InnerException is WebException webEx &&
                    (   webEx.Status == WebExceptionStatus.ConnectFailure  // No Internet connection
                     || webEx.Status == WebExceptionStatus.NameResolutionFailure //VPN/proxy issues
                     || webEx.Status == WebExceptionStatus.Timeout
                     || webEx.Status == WebExceptionStatus.SendFailure
                     || webEx.Status == WebExceptionStatus.ConnectionClosed
                     || webEx.Status == WebExceptionStatus.ReceiveFailure
                    )
               )
            {
                return true;
            }

            try
            {
                // Second test: a name-resolution error reported through HttpRequestError, or a
                // message that begins with the host-not-known text.
                if (ex is System.Net.Http.HttpRequestException newHttpEx)
                {
                    if (newHttpEx.HttpRequestError == System.Net.Http.HttpRequestError.NameResolutionError)
                    {
                        return true;
                    }

                    if (ex.Message.StartsWith("No such host is known"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // skip on errors, exceptions are always specific to the httprequestexception instead
            }

            return false;
        }

        /// <summary>
        /// Checks if HttpRequestException is caused by status code (e.g. 500 Internal Server Error) or other types of network issues.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool IsPossibleProxyError(System.Net.Http.HttpRequestException ex)
        {
            // no status code is considered a proxy error like DNS, timeout, bad connections, etc..
            if (ex.Data.Contains("StatusCode"))
            {
                // The stored value must be a boxed int, as AddStatusCode stores it, or the cast
                // throws. Example: 503 gives true and 404 gives false.
                int statusCode = (int)ex.Data["StatusCode"];

                return statusCode >= 500 && statusCode < 600;
            }

            return true;
        }

        public static void AddStatusCode(System.Net.Http.HttpRequestException ex, int statusCode)
        {
            ex.Data["StatusCode"] = statusCode;
        }
    }
}
