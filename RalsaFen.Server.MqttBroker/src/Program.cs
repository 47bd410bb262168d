/*
 * Each positional argument, in the order user, password, port, overrides its setting from the JSON
 * file. The program then starts the MQTT service and blocks on a signal, and calls Stop once the
 * wait ends.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;

namespace RalsaFen.Server.MqttBroker
{
    /// <summary>
    /// Starts the broker with the user, password and port given as arguments, else those of
    /// mqttbroker.settings.json, and runs until stopped (Ctrl+C or SIGTERM).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The settings file is read even when all three arguments are given, so it must exist
            // and parse.
            var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mqttbroker.settings.json"))).RootElement;
            var user = args.Length > 0 ? args[0] : settings.GetProperty("user").GetString();
            var pwd = args.Length > 1 ? args[1] : settings.GetProperty("pwd").GetString();
            // int.Parse throws when the third argument is not a number.
            var port = args.Length > 2 ? int.Parse(args[2]) : settings.GetProperty("port").GetInt32();

            var service = new MqttService(user, pwd, port);
            // On failure the program prints a message and returns without waiting or calling Stop.
            if (!service.Status())
            {
                Console.WriteLine("The MQTT broker could not be created.");
                return;
            }
            Console.WriteLine($"MQTT broker on port {port}. Press Ctrl+C to stop.");
            var stop = new ManualResetEventSlim();
            // Setting Cancel keeps the runtime from ending the process at once, so control reaches
            // service.Stop after Wait returns.
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
                stop.Wait();
            service.Stop();
            Console.WriteLine("MQTT broker stopped.");
        }
    }
}
