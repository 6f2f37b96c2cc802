// Stand-in for the product's web server, which the update check reads version.xml from and
// downloads the new installer from. It serves, on 127.0.0.1 only, the files of its www folder
// (www/newer: a newer version than this one, www/current: this version) and, for any other
// name, the files beside it in bin/ (setup.exe, the installer stand-in, as the new installer).
// Each request is logged as "GET /path status".
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace WebServerStandIn
{
    public static class WebServer
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            Start(port, Console.Out);
            Console.WriteLine("serving http://127.0.0.1:{0}/ (Ctrl+C ends)", port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Serves on a thread of its own until the listener is stopped.</summary>
        public static HttpListener Start(int port, TextWriter log)
        {
            string bin = Path.GetDirectoryName(typeof(WebServer).Assembly.Location);
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    string name = context.Request.Url.AbsolutePath.TrimStart('/');
                    string file = Path.Combine(bin, "www", name);
                    if (!File.Exists(file))
                        file = Path.Combine(bin, Path.GetFileName(name));
                    if (name.Length > 0 && File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    lock (log)
                        log.WriteLine("GET /{0} {1}", name, context.Response.StatusCode);
                    context.Response.Close();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }
    }
}
