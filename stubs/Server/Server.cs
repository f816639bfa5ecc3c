// Stand-in for the Teacher On Demand server, which cannot be had here: a small HttpListener program that
// serves the games list, takes posted values and serves files, over a folder, on the 127.0.0.1 address it is given.
// Usage: mono Server.exe http://127.0.0.1:9000/ FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Teacher_On_Demand.Stubs
{
    public static class Server
    {
        public static readonly List<string> values = new List<string>();

        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0] + ", serving " + args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                answer(context, args[1]);
                context.Response.Close();
            }
        }

        private static void answer(HttpListenerContext context, string folder)
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            string file = Path.Combine(folder, path);
            if (context.Request.HttpMethod == "GET" && path == "api/1/games/list")
            {
                IEnumerable<string> games = Directory.GetFiles(folder).Select(name => "{\"name\":\"" + Path.GetFileName(name) + "\"}");
                context.Response.ContentType = "application/json";
                write(context, Encoding.UTF8.GetBytes("[" + string.Join(",", games) + "]"));
            }
            else if (context.Request.HttpMethod == "POST" && path == "api/values")
            {
                string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                foreach (string field in form.Split('&').Where(field => field.StartsWith("value=")))
                {
                    string value = WebUtility.UrlDecode(field.Substring(6));
                    values.Add(value);
                    Console.WriteLine("value: " + value);
                }
            }
            else if (context.Request.HttpMethod == "GET" && File.Exists(file))
            {
                write(context, File.ReadAllBytes(file));
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static void write(HttpListenerContext context, byte[] body)
        {
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
