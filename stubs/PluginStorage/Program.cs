// Stand-in for the plugin-storage web server, which can't be had here. It listens on 127.0.0.1 and
// answers GET /api/data/?org=..&data_type=.. with the stored record that matches both, or 404.
// Usage: mono PluginStorage.exe [port, 5080] [records file, records.json beside the program]
using Get.AutoAddingDishData.DTOs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PluginStorage
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var recordsPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "records.json");
            Start(port, JsonConvert.DeserializeObject<List<SettingsResponse>>(File.ReadAllText(recordsPath)));
            Console.WriteLine($"Plugin storage is listening on http://127.0.0.1:{port}/api/data/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves the records until the returned listener is closed.
        /// </summary>
        public static HttpListener Start(int port, List<SettingsResponse> records)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/api/data/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    Answer(context, records);
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, List<SettingsResponse> records)
        {
            var query = context.Request.QueryString;
            var record = records.FirstOrDefault(r =>
                string.Equals(r.OrgId, query["org"], StringComparison.OrdinalIgnoreCase) && r.DataType == query["data_type"]);
            Console.WriteLine($"GET {context.Request.Url.PathAndQuery}: {(record == null ? 404 : 200)}");
            var body = Encoding.UTF8.GetBytes(record == null ? "No record for this org and data_type" : JsonConvert.SerializeObject(record));
            context.Response.StatusCode = record == null ? 404 : 200;
            context.Response.ContentType = record == null ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
