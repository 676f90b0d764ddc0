// A small stand-in for the Zallezo server, not the real one: on http://localhost:<port>/ it answers GET /{_id} with the
// strings of its data file (app.json beside it, or the second argument) in the form that ALDatabase.parseResponse reads:
// "__v" first, then baseLanguage and the flags, then "data" (language, group, {version, entries}) limited to the
// query's languages and groups (comma-separated). Any other path gets 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ZallezoServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Start(port, args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "app.json"));
            Console.WriteLine("Zallezo stand-in server listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataFile)
        {
            JObject app = JObject.Parse(File.ReadAllText(dataFile));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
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
                    Answer(app, context);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Answer(JObject app, HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
                if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/" + (string)app["_id"])
                {
                    response.StatusCode = 404;
                    return;
                }
                string[] languages = context.Request.QueryString["languages"]?.Split(',');
                string[] groups = context.Request.QueryString["groups"]?.Split(',');

                JObject data = new JObject();
                foreach (JProperty language in ((JObject)app["data"]).Properties())
                {
                    if (languages == null || languages.Contains(language.Name))
                        data[language.Name] = new JObject(((JObject)language.Value).Properties().Where(g => groups == null || groups.Contains(g.Name)));
                }
                JObject answer = new JObject
                {
                    ["__v"] = app["__v"],
                    ["baseLanguage"] = app["baseLanguage"],
                    ["collectMissingEnabled"] = app["collectMissingEnabled"],
                    ["draftModeEnabled"] = app["draftModeEnabled"],
                    ["data"] = data
                };
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                response.ContentType = "application/json";
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
