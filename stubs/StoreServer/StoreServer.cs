// Stand-in for the store servers that SSOnChecker asks for their sign-in methods. It listens on
// 127.0.0.1 and serves what its command line gives it:
//   StoreServer.exe <port> [pna <path> <method,...>] [ds <path> <protocol,...>] ...
// A pna site answers GET <path> with a config.xml listing the logon methods. A ds store answers
// GET <path> with 401 and an auth challenge (see stubs/ClientAuth) naming <path>/token, and
// answers the POST to <path>/token with 300 and a requesttokenchoices document of the protocols.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace StoreServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<HttpListenerRequest, HttpListenerResponse, string>> routes =
            new Dictionary<string, Func<HttpListenerRequest, HttpListenerResponse, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// sites: triples of kind (pna or ds), path and comma-separated methods.
        /// </summary>
        public Server(int port, IList<string> sites)
        {
            for (int i = 0; i + 2 < sites.Count; i += 3)
            {
                string kind = sites[i], path = sites[i + 1];
                string[] methods = sites[i + 2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (kind == "pna")
                {
                    routes["GET " + path] = (req, resp) => PnaConfig(methods);
                }
                else if (kind == "ds")
                {
                    routes["GET " + path] = (req, resp) =>
                    {
                        resp.StatusCode = 401;
                        resp.AddHeader("WWW-Authenticate", string.Format(
                            "ObrotroAuth realm=\"{0}\", locations=\"{0}/token\", serviceroothint=\"{1}\"", path, req.Url.GetLeftPart(UriPartial.Authority) + path));
                        return "";
                    };
                    routes["POST " + path + "/token"] = (req, resp) =>
                    {
                        // Any POST, with or without credentials, gets 300 and the list of choices;
                        // no token is ever issued here, unlike a real token service.
                        resp.StatusCode = 300;
                        return TokenChoices(methods, req.Url.AbsoluteUri);
                    };
                }
                else
                {
                    throw new ArgumentException("Unknown site kind '" + kind + "' (pna or ds)");
                }
            }
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Func<HttpListenerRequest, HttpListenerResponse, string> route;
                string body = "";
                if (routes.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out route))
                {
                    body = route(context.Request, context.Response);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string PnaConfig(string[] methods)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<PNAgent_Configuration>\n  <Logon>\n");
            foreach (string m in methods)
            {
                xml.AppendFormat("    <LogonMethod>{0}</LogonMethod>\n", m);
            }
            return xml.Append("  </Logon>\n</PNAgent_Configuration>\n").ToString();
        }

        private static string TokenChoices(string[] protocols, string location)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<requesttokenchoices xmlns=\"urn:storeserver:requesttokenchoices\">\n  <choices>\n");
            foreach (string p in protocols)
            {
                xml.AppendFormat("    <choice><protocol>{0}</protocol><location>{1}</location></choice>\n", p, location);
            }
            return xml.Append("  </choices>\n</requesttokenchoices>\n").ToString();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 4 || (args.Length - 1) % 3 != 0)
            {
                Console.WriteLine("usage: StoreServer.exe <port> [pna|ds <path> <method,...>]...");
                return 1;
            }
            using (var server = new Server(int.Parse(args[0]), new List<string>(args).GetRange(1, args.Length - 1)))
            {
                server.Start();
                Console.WriteLine("Serving on http://127.0.0.1:{0}/; Ctrl+C ends it.", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
