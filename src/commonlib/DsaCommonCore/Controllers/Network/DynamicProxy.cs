/*
 * Implements IWebProxy by forwarding every call to the system web proxy, which the static Proxy
 * property fetches anew on each access instead of caching it.
 */
using System;
using System.Net;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    public class DynamicProxy : IWebProxy
    {
        public static IWebProxy Proxy
        {
            get { return WebRequest.GetSystemWebProxy(); }
        }

        public ICredentials Credentials
        {
            set => Proxy.Credentials = value;
            get => Proxy.Credentials;
        }

        public Uri GetProxy(Uri destination)
        {
            return Proxy.GetProxy(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return Proxy.IsBypassed(host);
        }
    }
}
