using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaFen.Cli
{
    public static class Program
    {
        /// <summary>
        /// With arguments, runs that one command and exits; without, shows the welcome, logs in
        /// (key file, else the prompt) and reads commands until quit.
        /// </summary>
        public static void Main(string[] args)
        {
            var factory = new MegaFactory();
            if (args.Length > 0)
            {
                Execute(factory, string.Join(" ", args));
                return;
            }

            factory.Get("welcome").Run("", false);
            factory.Get("login").Get("{}", false);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Execute(factory, line) == "quit") break;
            }
        }

        internal static string Execute(MegaFactory factory, string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            var name = words[0].ToLower();
            var request = Request(line.Trim().Substring(words[0].Length).Trim(), words);
            try
            {
                var cmd = factory.Get(name);
                // login and environment answer with a result, with no spinner over login's prompt;
                // the other commands run.
                if (name == "login" || name == "environment")
                    cmd.Get(request, false);
                else
                    cmd.Run(request);
            }
            catch (Exception)
            {
                Util.Oops();
            }
            return name;
        }

        /// <summary>
        /// The words after the name: their JSON when they parse as JSON, else the JSON array of the
        /// line's words; no words give an empty request.
        /// </summary>
        internal static string Request(string rest, string[] words)
        {
            if (rest.Length == 0) return "{}";
            try
            {
                JToken.Parse(rest);
                return rest;
            }
            catch (JsonException)
            {
                return JsonConvert.SerializeObject(words);
            }
        }
    }
}
