// Stand-in for the TheGamesDB v1 API, which no machine here reaches: an HTTP server on the
// loopback address that answers Genres, Developers and Games/ByGameName from its own data file
// (data/games.json) and serves the boxart pictures beside it.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace TheGamesDB
{
    public class TheGamesDBServer
    {
        private const string IMAGES = "/images/";
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly JObject data;

        /// <param name="address">host:port on this machine, for example 127.0.0.1:8765.</param>
        /// <param name="dataFolder">The folder of games.json and the pictures.</param>
        public TheGamesDBServer(string address, string dataFolder)
        {
            this.dataFolder = dataFolder;
            data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "games.json")));
            listener.Prefixes.Add($"http://{address}/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: TheGamesDB.exe <address:port> [data folder]");
                Environment.Exit(2);
            }

            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            new TheGamesDBServer(args[0], dataFolder).Start();
            Console.WriteLine($"TheGamesDB stand-in listening on http://{args[0]}/v1/");
            Thread.Sleep(Timeout.Infinite);
        }

        private void serve()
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

                try
                {
                    answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path.StartsWith(IMAGES))
            {
                string picture = Path.Combine(dataFolder, Path.GetFileName(path.Substring(IMAGES.Length)));
                if (File.Exists(picture))
                {
                    write(context, File.ReadAllBytes(picture), "image/png");
                    return;
                }
            }
            else if (path == "/v1/Genres" || path == "/v1/Developers")
            {
                string list = path.Substring(4).ToLowerInvariant();
                var byId = new JObject(data[list].Select(x => new JProperty(x["id"].ToString(), x)));
                // Unlike the real API, this reply carries no status text, count or allowance
                // fields.
                writeJson(context, new JObject { ["code"] = 200, ["data"] = new JObject { [list] = byId } });
                return;
            }
            else if (path == "/v1/Games/ByGameName")
            {
                // The apikey parameter, which the real v1 API requires, is ignored here, and all
                // matches come back on one page.
                string name = context.Request.QueryString["name"] ?? string.Empty;
                var games = data["games"].Where(x => x["game_title"].ToString().IndexOf(name, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
                var boxart = new JObject(games.Select(x => new JProperty(x["id"].ToString(), new JArray(new JObject { ["side"] = "front", ["filename"] = x["boxart"] }))));
                writeJson(context, new JObject
                {
                    ["code"] = 200,
                    ["data"] = new JObject { ["games"] = new JArray(games.Select(x => new JObject(((JObject)x).Properties().Where(p => p.Name != "boxart")))) },
                    ["include"] = new JObject
                    {
                        ["boxart"] = new JObject
                        {
                            ["base_url"] = new JObject { ["thumb"] = $"http://{context.Request.Url.Authority}{IMAGES}" },
                            ["data"] = boxart
                        }
                    }
                });
                return;
            }

            context.Response.StatusCode = 404;
        }

        private static void writeJson(HttpListenerContext context, JObject json)
        {
            write(context, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json");
        }

        private static void write(HttpListenerContext context, byte[] body, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
