using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Caldevan.Services
{
    public enum CaldevanServiceEnvironment
    {
        Production,
        Stage,
        Develop,
        Release,
        Test,
        Preview
    }

    /// <summary>
    /// Requests to the back end. Each environment's base address is a setting the host makes
    /// before the core starts; a request to an environment without one fails with an error.
    /// </summary>
    public static class ServiceClient
    {
        public static readonly Dictionary<CaldevanServiceEnvironment, Uri> BaseAddresses = new Dictionary<CaldevanServiceEnvironment, Uri>();

        /// <summary>
        /// Gives null when the environment has no base address.
        /// </summary>
        internal static Uri GetAddress(CaldevanServiceEnvironment environment, string path)
        {
            Uri baseAddress;
            return BaseAddresses.TryGetValue(environment, out baseAddress) ? new Uri(baseAddress, path) : null;
        }

        /// <summary>
        /// Pairs of names and values, escaped, as "name=value&amp;name=value".
        /// </summary>
        internal static string Query(params string[] pairs)
        {
            return string.Join("&", Enumerable.Range(0, pairs.Length / 2)
                .Select(i => pairs[2 * i] + "=" + Uri.EscapeDataString(pairs[2 * i + 1] ?? string.Empty)));
        }

        internal static void GetAsync(CaldevanServiceEnvironment environment, string path, Action<XElement, Exception> handler)
        {
            SendAsync(environment, path, null, handler);
        }

        internal static void PostAsync(CaldevanServiceEnvironment environment, string path, string form, Action<XElement, Exception> handler)
        {
            SendAsync(environment, path, form, handler);
        }

        /// <summary>
        /// The handler gets the answer's root element, or the error (an HTTP error status among
        /// them) and null. It runs on a background thread.
        /// </summary>
        private static void SendAsync(CaldevanServiceEnvironment environment, string path, string form, Action<XElement, Exception> handler)
        {
            var address = GetAddress(environment, path);
            if (address == null)
            {
                handler(null, new InvalidOperationException(string.Format("No service address is set for {0}.", environment)));
                return;
            }

            var client = new WebClient { Encoding = Encoding.UTF8 };
            if (form == null)
            {
                client.DownloadStringCompleted += (s, e) => Complete(e.Error, e.Error == null ? e.Result : null, handler);
                client.DownloadStringAsync(address);
            }
            else
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.UploadStringCompleted += (s, e) => Complete(e.Error, e.Error == null ? e.Result : null, handler);
                client.UploadStringAsync(address, "POST", form);
            }
        }

        private static void Complete(Exception error, string result, Action<XElement, Exception> handler)
        {
            XElement element = null;
            if (error == null)
            {
                try
                {
                    element = XElement.Parse(result);
                }
                catch (XmlException e)
                {
                    error = e;
                }
            }

            handler(element, error);
        }
    }
}
