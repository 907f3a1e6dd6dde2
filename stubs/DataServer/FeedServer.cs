/*
 * Stand-in for the app's data server: serves the files of the feeds folder over HTTP on localhost.
 * Dates in the feeds are written relative to the moment they are served: {{day+N HH:mm}} is that
 * time N days from today (N may be negative), {{now+M}} is M minutes from now.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DataServer
{
    public static class FeedServer
    {
        public const int Port = 5311;

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "feeds");

        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : Port;
            Start(Folder, port);
            Console.WriteLine($"Serving {Folder} on http://localhost:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    Answer(await listener.GetContextAsync(), folder);
                }
            });
            return listener;
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            var root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'))));
            using (var response = context.Response)
            {
                if (!path.StartsWith(root) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                var body = Encoding.UTF8.GetBytes(WithDates(File.ReadAllText(path), DateTime.Now));
                response.ContentType = "text/xml; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        public static string WithDates(string text, DateTime now)
        {
            text = Regex.Replace(text, @"\{\{day([+-]\d+) (\d\d):(\d\d)\}\}", m =>
                Format(now.Date.AddDays(int.Parse(m.Groups[1].Value)).AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value))));
            return Regex.Replace(text, @"\{\{now([+-]\d+)\}\}", m =>
                Format(now.AddSeconds(-now.Second).AddMinutes(int.Parse(m.Groups[1].Value))));
        }

        static string Format(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss");
    }
}
