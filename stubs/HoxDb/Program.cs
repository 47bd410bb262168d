// Stand-in for the HoxDb back-end server, which cannot be had here (see backend.md beside the
// project and the README). It serves PUT /Ho/Cmd/{controller}/{endpoint} and POST /Home/Upload
// over HTTP, and the same calls by AMQP RPC when a RabbitMQ host is set in hoxdb.settings.json.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace HoxDb
{
    public static class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Configuration.AddJsonFile("hoxdb.settings.json", optional: true).AddCommandLine(args);
            var cfg = builder.Configuration;
            var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var calls = new Calls(store, cfg);
            var app = builder.Build();

            app.MapPut("/Ho/Cmd/{controller}/{endpoint}", async (string controller, string endpoint, HttpRequest req) =>
            {
                var body = JToken.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                var reply = calls.Dispatch(controller + endpoint, body["document"]);
                return Results.Content(reply.ToString(Formatting.None), "application/json");
            });

            app.MapPost("/Home/Upload", async (HttpRequest req) =>
            {
                string secret = req.Headers["secret"], folder = req.Headers["folder"];
                if (!store.Has(secret)) return Results.Unauthorized();
                var file = (await req.ReadFormAsync()).Files["file"];
                if (file == null) return Results.BadRequest();
                var alias = store.Find(store.Master, "hoxcustomers", new JObject { ["secret"] = secret })
                    .Select(c => (string)c["alias"]).FirstOrDefault() ?? "master";
                var dir = Path.Combine(AppContext.BaseDirectory, cfg["UploadDir"] ?? "uploads", alias, Path.GetFileName(folder ?? ""));
                Directory.CreateDirectory(dir);
                using (var fs = File.Create(Path.Combine(dir, Path.GetFileName(file.FileName))))
                    await file.CopyToAsync(fs);
                return Results.Ok(new { Success = true, Message = $"{file.FileName} stored in {alias}/{folder}" });
            });

            if (!string.IsNullOrEmpty(cfg["RabbitHost"]))
            {
                IConnection amqp = null;
                app.Lifetime.ApplicationStarted.Register(() => amqp = ServeAmqp(calls, cfg));
                app.Lifetime.ApplicationStopping.Register(() => amqp?.Abort());
            }
            return app;
        }

        /// <summary>
        /// One queue per call (routing key controller+endpoint on the default exchange); each
        /// reply goes to the call's ReplyTo with its CorrelationId.
        /// </summary>
        private static IConnection ServeAmqp(Calls calls, IConfiguration cfg)
        {
            try
            {
                var conn = new ConnectionFactory
                {
                    HostName = cfg["RabbitHost"], UserName = cfg["RabbitUser"], Password = cfg["RabbitPwd"], VirtualHost = "/"
                }.CreateConnection();
                var ch = conn.CreateModel();
                foreach (var key in Calls.Keys)
                {
                    ch.QueueDeclare(key, false, false, false, null);
                    var consumer = new EventingBasicConsumer(ch);
                    consumer.Received += (s, ea) =>
                    {
                        JToken request;
                        try { request = JToken.Parse(Encoding.UTF8.GetString(ea.Body)); }
                        catch (JsonException) { request = null; }
                        var reply = calls.Dispatch(ea.RoutingKey, request);
                        var props = ch.CreateBasicProperties();
                        props.CorrelationId = ea.BasicProperties.CorrelationId;
                        if (!string.IsNullOrEmpty(ea.BasicProperties.ReplyTo))
                            ch.BasicPublish("", ea.BasicProperties.ReplyTo, props, Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
                        ch.BasicAck(ea.DeliveryTag, false);
                    };
                    ch.BasicConsume(key, false, consumer);
                }
                Console.WriteLine($"HoxDb stand-in serving AMQP on {cfg["RabbitHost"]}.");
                return conn;
            }
            catch (Exception e)
            {
                Console.WriteLine($"HoxDb stand-in: no AMQP ({e.Message}).");
                return null;
            }
        }
    }
}
