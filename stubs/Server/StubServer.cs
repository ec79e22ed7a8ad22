// Stand-in for the back-end servers (sign-in, billing, programme guide and streaming): one small
// HttpListener program on loopback speaking the wire protocol of DESIGN.md in the shared folder, with its
// accounts and guide in data.xml beside it. Billing answers unpaid (402) for every account unless
// a test's own call to MakePaying says otherwise. Run alone: dotnet run --project stubs/Server [port]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Caldevan.Stubs
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly XElement data = XElement.Load(Path.Combine(AppContext.BaseDirectory, "data.xml"));
        private readonly Dictionary<string, XElement> sessions = new Dictionary<string, XElement>();
        private readonly HashSet<string> paying = new HashSet<string>();
        private readonly HashSet<string> subscribed = new HashSet<string>();
        private readonly HashSet<string> orders = new HashSet<string>();

        /// <summary>
        /// Port 0 takes a free one.
        /// </summary>
        public StubServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            this.Address = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            this.listener.Prefixes.Add(this.Address.ToString());
            this.listener.Start();
            new Thread(this.Run) { IsBackground = true }.Start();
        }

        public Uri Address { get; private set; }

        public static void Main(string[] args)
        {
            using (var server = new StubServer(args.Length > 0 ? int.Parse(args[0]) : 5081))
            {
                Console.WriteLine("Serving on {0}", server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// The billing stand-in's only way to let an account pay; for tests alone.
        /// </summary>
        public void MakePaying(string username)
        {
            lock (this.data)
            {
                this.paying.Add((string)this.data.Element("accounts").Elements().Single(a => (string)a.Attribute("username") == username).Attribute("identifier"));
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status = 200;
                XElement answer = null;
                try
                {
                    var query = context.Request.QueryString;
                    if (context.Request.HttpMethod == "POST")
                    {
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            query = HttpUtility.ParseQueryString(reader.ReadToEnd());
                        }
                    }

                    lock (this.data)
                    {
                        answer = this.Answer(context.Request.Url.AbsolutePath.Trim('/'), query);
                    }
                }
                catch (Refusal refusal)
                {
                    status = refusal.Status;
                }

                var body = Encoding.UTF8.GetBytes(answer != null ? answer.ToString() : string.Empty);
                try
                {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client, or the listener, is gone.
                }
            }
        }

        private XElement Answer(string path, NameValueCollection query)
        {
            switch (path)
            {
                case "sso/login":
                    return this.SignIn(a => (string)a.Attribute("username") == query["username"] && (string)a.Attribute("password") == query["password"]);
                case "sso/token":
                    return this.SignIn(a => (string)a.Attribute("msisdn") == query["msisdn"] && (string)a.Attribute("token") == query["token"]);
                case "sso/logout":
                    this.sessions.Remove(query["token"] ?? string.Empty);
                    return new XElement("logout");
                case "purchasing/subscription":
                    return this.Subscription(this.Account(query, true));
                case "purchasing/orders":
                    var account = this.Account(query, true);
                    return new XElement("orders", this.orders.Where(o => o.StartsWith(account + "|")).Select(o => new XElement("order", new XAttribute("media", o.Substring(account.Length + 1)))));
                case "purchasing/subscribe":
                    this.subscribed.Add(this.PayingAccount(query));
                    return this.Subscription(this.Account(query, true));
                case "purchasing/purchase":
                    var media = this.Media(query["media"]);
                    this.orders.Add(this.PayingAccount(query) + "|" + media.Attribute("id").Value);
                    return new XElement("order", new XAttribute("media", media.Attribute("id").Value));
                case "epg/live":
                case "epg/events":
                case "epg/clips":
                case "epg/sport":
                case "epg/radio":
                case "epg/internetradio":
                    return Timed(this.data.Element(path.Substring(4)));
                case "epg/movies":
                    return Timed(this.data.Elements("movies").FirstOrDefault(m => (string)m.Attribute("language") == query["language"]) ?? Refuse<XElement>(404));
                case "epg/media":
                    return Timed(this.Media(query["id"]));
                case "streaming/uri":
                    return this.Stream(query);
                default:
                    return Refuse<XElement>(404);
            }
        }

        private XElement SignIn(Func<XElement, bool> match)
        {
            var account = this.data.Element("accounts").Elements().FirstOrDefault(match) ?? Refuse<XElement>(401);
            var token = Guid.NewGuid().ToString();
            this.sessions[token] = account;

            var session = new XElement("session", new XAttribute("token", token));
            foreach (var name in new[] { "identifier", "firstName", "lastName", "msisdn", "iptv" })
            {
                session.SetAttributeValue(name, (string)account.Attribute(name) ?? string.Empty);
            }

            return session;
        }

        /// <summary>
        /// The identifier of the signed-in account, or null; required, an unknown token is 401.
        /// </summary>
        private string Account(NameValueCollection query, bool required)
        {
            XElement account;
            if (!this.sessions.TryGetValue(query["token"] ?? string.Empty, out account))
            {
                return required ? Refuse<string>(401) : null;
            }

            return (string)account.Attribute("identifier");
        }

        private string PayingAccount(NameValueCollection query)
        {
            var account = this.Account(query, true);
            return this.paying.Contains(account) ? account : Refuse<string>(402);
        }

        private XElement Subscription(string account)
        {
            return new XElement("subscription", this.subscribed.Contains(account) ? new XAttribute("type", "Live") : null);
        }

        private XElement Media(string id)
        {
            return this.data.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id && e.Name != "category" && e.Name != "stream") ?? Refuse<XElement>(404);
        }

        /// <summary>
        /// Live TV needs a Live subscription, an event or a movie an order of it; clips and
        /// trailers are free.
        /// </summary>
        private XElement Stream(NameValueCollection query)
        {
            var media = this.Media(query["media"]).Attribute("id").Value;
            var kind = query["kind"];
            var account = this.Account(query, false);

            var entitled = kind == "Clip" || kind == "Trailer"
                || (kind == "LiveTV" && this.subscribed.Contains(account))
                || ((kind == "LiveEvent" || kind == "Movie") && this.orders.Contains(account + "|" + media));
            if (!entitled)
            {
                Refuse<XElement>(403);
            }

            return new XElement("stream", new XAttribute("uri", new Uri(this.Address, string.Format("streams/{0}/{1}/{2}", kind, media, query["stream"]))));
        }

        /// <summary>
        /// A copy with its times, minutes from now in data.xml, as local times.
        /// </summary>
        private static XElement Timed(XElement element)
        {
            var copy = new XElement(element);
            foreach (var time in copy.DescendantsAndSelf().Attributes().Where(a => a.Name == "start" || a.Name == "end"))
            {
                time.Value = DateTime.Now.AddMinutes(double.Parse(time.Value, CultureInfo.InvariantCulture)).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }

            return copy;
        }

        private static T Refuse<T>(int status)
        {
            throw new Refusal(status);
        }

        private class Refusal : Exception
        {
            public Refusal(int status)
            {
                this.Status = status;
            }

            public int Status { get; private set; }
        }
    }
}
