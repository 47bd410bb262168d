/*
 * Logs a console user in and copies the session values it gets back into the shared configuration.
 * _get picks one of three paths. It uses credentials passed in the request, or, when no user is
 * given, reloads a key file under BasePath, or it falls back to interactive prompts. PerformLogin
 * sends the credentials through hxSvc.Run and, on success, stores seven response values in
 * _config. When asked, it also writes them as one pipe-separated line: the alias in plain text and
 * the other six through IwCript.Encrypt. The key-file reader expects that same field order.
 */
using System;
using System.Diagnostics.Contracts;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using System.IO;
using Newtonsoft.Json.Serialization;
using RalsaFen.DB.Utils;

namespace RalsaFen.Cli
{
    /// <summary>
    /// Command whose only supported operation is _get; the run and search entry points reject every
    /// call.
    /// </summary>
    public class Login: BaseCmd, ICmd
    {
        private static IHoAuth authSvc = new HoAuth(_fac);
        public Login(IHo hxsvc, IConfiguration config, IFactory fac) : base(hxsvc, config, fac)
        {
            
        }

        /// <summary>
        /// Unsupported for this command: any call throws.
        /// </summary>
        internal override void _run(dynamic request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported for this command: any call throws.
        /// </summary>
        internal override SearchResult _search(dynamic request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the secret held in _config["HoxDbApiSecret"]. Success means that value is
        /// non-empty, so a login that stored an empty secret still reports failure.
        /// </summary>
        internal override BasicResponse _get(dynamic request)
        {
            if (request != null)
            {
                if (request.user != null && request.pwd != null)
                {
                    // If this login fails, control drops to AskForCredentials below, which reuses
                    // request.user and prompts only for the password.
                    if (PerformLogin(request.user.ToString(), request.pwd.ToString(), (bool)request.save))
                    {
                        return new BasicResponse
                        {
                            Success = !string.IsNullOrEmpty(_config["HoxDbApiSecret"]),
                            Result = _config["HoxDbApiSecret"]
                        };
                    }
                }
                else if (request.user == null)
                {
                    // With no user given and no key file, control also ends at the interactive
                    // prompt.
                    if (File.Exists(Path.Combine(BasePath, "settings.hx")))
                    {
                        using (StreamReader sr = new StreamReader(File.OpenRead(Path.Combine(BasePath, "settings.hx"))))
                        {
                            var settingsdata = sr.ReadLine();
                            if (!string.IsNullOrEmpty(settingsdata))
                            {
                                try
                                {
                                    // The fields are read in the order PerformLogin writes them.
                                    // If the line has fewer than seven fields, an index error is
                                    // caught below. Config keys assigned before the missing field
                                    // keep their new values; for example, "a|b|c" sets the alias,
                                    // secret and startaction, then fails on index 3.
                                    _config["HoxAlias"] = settingsdata.Split('|')[0];
                                    _config["HoxDbApiSecret"] = IwCript.Decrypt( settingsdata.Split('|')[1]);
                                    _config["startaction"] = IwCript.Decrypt(settingsdata.Split('|')[2]);
                                    _config["startpage"] = IwCript.Decrypt(settingsdata.Split('|')[3]);
                                    _config["mqttuser"] = IwCript.Decrypt(settingsdata.Split('|')[4]);
                                    _config["mqttpwd"] = IwCript.Decrypt(settingsdata.Split('|')[5]);
                                    _config["symkey"] = IwCript.Decrypt(settingsdata.Split('|')[6]);
                                    Console.WriteLine("Loged in with key file.");
                                    return new BasicResponse()
                                    {
                                        Result = _config["HoxDbApiSecret"],
                                        Success = true
                                    };
                                }
                                catch
                                {
                                    Console.WriteLine("Error loading key file.");
                                    // Releases the reader's handle on the file before the delete
                                    // below, while still inside the using block.
                                    sr.Dispose();
                                    File.Delete(Path.Combine(BasePath, "settings.hx"));
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the request is null, when explicit credentials failed, when the user is
            // given but the password is missing, or when no usable key file exists.
            AskForCredentials(request);
            return new BasicResponse()
            {
                Success = !string.IsNullOrEmpty(_config["HoxDbApiSecret"]),
                Result = _config["HoxDbApiSecret"]
            };   
        }

        /// <summary>
        /// Uses request.user as the login name when present; otherwise it prompts for it. It calls
        /// itself again after each failed PerformLogin, so it returns only once a login succeeds.
        /// </summary>
        internal void AskForCredentials(dynamic request)
        {
            string email;
            if (request?.user != null)
                email = request.user.ToString();
            else
            {
                Console.Write("Login:");
                email = Console.ReadLine();
            }

            Console.Write("Password:");

            string pass = ReadPwd();

            // Only "y", in either case, saves the key file; any other answer keeps the session in
            // memory only.
            Console.Write("Keep me logged in? [y/n]:");
            string saveme = Console.ReadLine();

            if (!PerformLogin(email, pass, saveme.ToLower().Equals("y")))
            {
                this.AskForCredentials(request);
            }
        }

        /// <summary>
        /// Reads keys without echoing them and prints "*" for each one. Backspace on an empty
        /// buffer does nothing.
        /// </summary>
        internal string ReadPwd()
        {
            string password = "";
            ConsoleKeyInfo key;
            do
            {
                key = Console.ReadKey(true);
                if (key.Key != ConsoleKey.Backspace)
                {
                    // The Enter key is also appended here as '\r', which the final Replace
                    // removes. Typing a, b, Backspace, c, Enter returns "ac".
                    password += key.KeyChar;

                    Console.Write("*");
                }
                else if (password.Length > 0)
                {
                    password = password.Substring(0, password.Length - 1);
                    Console.Write("\b \b");
                }
            }
            while (key.Key != ConsoleKey.Enter);
            Console.WriteLine("");
            return password.Replace("\r", "");
        }

        /// <summary>
        /// Returns true only when the service reports Success. A failed response prints auth.Error,
        /// and any exception prints a generic message; both return false.
        /// </summary>
        public bool PerformLogin(string email, string pwd, bool persist)
        {
            try
            {
                Console.WriteLine("Logging in ...");
                nrequest.user = email;
                nrequest.pwd = pwd;

            var auth = hxSvc.Run<dynamic>("Wi","Auth", nrequest, false, false);
            if((bool)auth.Success)
            {
                _config["HoxDbApiSecret"] = auth.secret;
                _config["HoxAlias"] = auth.alias;
                _config["startaction"] = auth.startaction;
                _config["startpage"] = auth.startpage;
                _config["mqttuser"] = auth.mqttuser;
                _config["mqttpwd"] = auth.mqttpwd;
                _config["symkey"] = auth.symkey;
                // File.Create replaces any existing key file with the new session's values.
                if(persist)
                {
                    using (StreamWriter sw = new StreamWriter(File.Create(Path.Combine(BasePath, "settings.hx"))))
                    {
                        var data = auth.alias.ToString() + "|" + 
                            IwCript.Encrypt(_config["HoxDbApiSecret"]) + "|" +
                            IwCript.Encrypt(_config["startaction"]) + "|" +
                            IwCript.Encrypt(_config["startpage"]) + "|" +
                            IwCript.Encrypt(_config["mqttuser"]) + "|" +
                            IwCript.Encrypt(_config["mqttpwd"]) + "|" +
                            IwCript.Encrypt(_config["symkey"]);
                            sw.WriteLine(data);
                    }
                }
                    Console.WriteLine("Your are now logged in.");
                    return true;

                }
                Console.WriteLine(auth.Error);

            }
            catch(Exception)
            {
                Console.WriteLine("Wasn't possible to login. Please try again.");
            }
            return false;
        }
    }
}
