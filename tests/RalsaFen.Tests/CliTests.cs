/*
 * Runs whole command lines through the CLI's own Program.Execute, with the console's output and
 * input redirected. The tests assert on the printed text, on files the commands write in the
 * working directory, and on records that Backend.Find reads straight from the store. They share
 * the process-wide console, the settings file and the static MegaFactory.ho client. Each command
 * therefore works with the login and environment left by the commands before it, which is why most
 * tests begin with a login. A command is a verb followed by a JSON argument, and its prompts are
 * answered by the lines of the input string, one line per prompt.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalsaFen.Cli;
using RalsaFen.Client.Common;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// Joins the collection whose fixture is Backend, so the web app is already running before the
    /// first test. The tests of a collection run one after another, not in parallel.
    /// </summary>
    [Collection("backend")]
    public class CliTests
    {
        /// <summary>
        /// The keys of the two accounts the backend knows. loginweb takes one of them, and
        /// Backend.Find uses the same key to check the store directly.
        /// </summary>
        private const string Master = "master-secret-0001", Demo = "demo-secret-0002";

        /// <summary>
        /// Runs one typed line through the program's own dispatch, with the given console input,
        /// and returns what it printed.
        /// </summary>
        internal static string Cli(string line, string input = "")
        {
            // Output is collected in memory so that the test can search it once the command
            // returns.
            var output = new StringWriter();
            var (oldOut, oldIn) = (Console.Out, Console.In);
            Console.SetOut(output);
            // An empty input string makes any prompt read end of input; "\n" answers one prompt
            // with an empty line.
            Console.SetIn(new StringReader(input));
            // The finally block puts the real streams back even when Execute throws. Without it,
            // later tests would print into this writer. The exception still reaches the test after
            // the streams are restored.
            try { Program.Execute(new MegaFactory(), line); }
            finally { Console.SetOut(oldOut); Console.SetIn(oldIn); }
            return output.ToString();
        }

        [Fact]
        public void LoginAndTheSimpleCommands()
        {
            // Removing the file first means the file checked below can only come from this login's
            // save flag.
            File.Delete("settings.hx");
            Assert.Contains("Your are now logged in.", Cli("login {\"user\":\"demo@ralsafen.example\",\"pwd\":\"demo-pwd\",\"save\":true}"));
            Assert.StartsWith("demo|", File.ReadAllText("settings.hx"));
            // After loginweb, a bare login reports that it used the key file, not typed
            // credentials.
            Cli("loginweb \"" + Master + "\"");
            Assert.Contains("Loged in with key file.", Cli("login"));
            Assert.Contains("\"Success\": true", Cli("count {\"container\":\"hoxshi\",\"filter\":{}}"));

            // A settings file that can't be used is deleted by a bare login, and the "\n" input
            // answers the prompt it then shows.
            File.WriteAllText("settings.hx", "broken");
            Cli("login", "\n");
            Assert.False(File.Exists("settings.hx"));
            // A refused login asks again, which reads keys from a terminal.
            Assert.Contains("Invalid user or password.", Cli("login {\"user\":\"demo@ralsafen.example\",\"pwd\":\"bad\",\"save\":false}"));
            // A null argument sends login to the prompt instead of parsing credentials.
            Assert.Contains("Login:", Cli("login null"));

            Assert.Contains("Exiting...", Cli("quit"));
            Assert.Contains("environment", Cli("help"));
            Assert.Contains("RalsaFen command line", Cli("clear"));
            Assert.Contains("Pk command", Cli("pk"));
            // An unknown verb prints a message; it does not throw.
            Assert.Contains("Invalid command", Cli("nosuchcommand"));
        }

        [Fact]
        public void EnvironmentHoldsForTheCommandsAfterIt()
        {
            // Reads the storage type of the static client that environment changes, so the switch
            // shows up in every later command.
            string Storage() => ((Ho)MegaFactory.ho)._storageType;
            Assert.Contains("Switched to sql mode.", Cli("environment {\"env\":\"sql\"}"));
            Assert.Equal("Mysql", Storage());
            // A rejected environment prints the valid choices. Called through the command object
            // directly, it returns a null Result, and the mode set before (Mysql) stays in place.
            Assert.Contains("Invalid request. Please choose", Cli("environment {\"env\":\"staging\"}"));
            Assert.Null(new MegaFactory().Get("environment").Get("{\"env\":\"staging\"}", false).Result);
            Assert.Equal("Mysql", Storage());
            Assert.Contains("sandbox", Cli("environment {\"env\":\"sandbox\"}"));
            Assert.Contains("production", Cli("environment {\"env\":\"production\"}"));
            // After production the storage type is RavenDb again, and the count below runs in that
            // mode.
            Assert.Equal("RavenDb", Storage());
            Cli("loginweb \"" + Master + "\"");
            Assert.Contains("\"Success\": true", Cli("count {\"container\":\"hoxcustomers\",\"filter\":{}}"));
        }

        [Fact]
        public void DocumentCommands()
        {
            Cli("loginweb \"" + Demo + "\"");
            Assert.Contains("\"Success\": true", Cli("add {\"container\":\"clinotes\",\"filter\":{\"text\":\"a\"}}"));
            Cli("add {\"container\":\"clinotes\",\"filter\":{\"text\":\"b\"}}");
            // Count puts the number of matches in Message, as a string.
            Assert.Contains("\"Message\": \"2\"", Cli("count {\"container\":\"clinotes\",\"filter\":{}}"));
            // The id is taken from the store directly, so getbyid is tested on its own.
            var id = (string)Backend.Find(Demo, "clinotes", new { text = "a" })["_id"];
            Assert.Contains("\"text\": \"a\"", Cli("getbyid {\"container\":\"clinotes\",\"filter\":{\"_id\":\"" + id + "\"}}"));
            Assert.Contains("\"text\": \"b\"", Cli("search {\"container\":\"clinotes\",\"filter\":{\"text\":\"b\"}}"));
            Assert.Contains("\"text\": \"b\"", Cli("list clinotes"));
            // An empty filter matches both notes; delete reports the number removed in Result,
            // here "2".
            Assert.Contains("\"Result\": \"2\"", Cli("delete {\"container\":\"clinotes\",\"filter\":{}}"));
            // With the container now empty, search reports failure instead of an empty list.
            Assert.Contains("\"Success\": false", Cli("search {\"container\":\"clinotes\",\"filter\":{}}"));
            // select runs raw SQL, and each row comes back as JSON named by its column alias.
            Assert.Contains("\"v\": 42", Cli("select {\"command\":\"SELECT 42 AS v\"}"));
        }

        [Fact]
        public void ContainerProfilesAndUsers()
        {
            Cli("loginweb \"" + Demo + "\"");
            // get writes the document to a file named after its id. The test edits that file, and
            // set writes it back to the store, where the renamed contact is then found.
            Cli("container {\"command\":\"get\",\"container\":\"contacts\",\"id\":\"contact-bob\"}");
            File.WriteAllText("contact-bob.json", File.ReadAllText("contact-bob.json").Replace("Bob", "Robert"));
            Cli("container {\"command\":\"set\",\"container\":\"contacts\",\"id\":\"contact-bob\"}");
            Assert.NotNull(Backend.Find(Demo, "contacts", new { name = "Robert" }));
            // Id "filtered" updates every document that matches the filter, which is given as a
            // JSON string inside the JSON. The value true stays a Boolean in the store, as the
            // next assertion checks.
            Cli("container {\"command\":\"update\",\"container\":\"contacts\",\"id\":\"filtered\",\"filter\":\"{\\\"name\\\":\\\"Robert\\\"}\",\"field\":\"vip\",\"value\":true}");
            Assert.Equal(JTokenType.Boolean, Backend.Find(Demo, "contacts", new { name = "Robert" })["vip"].Type);
            // get without an id prints an error instead of fetching.
            Assert.Contains("Oops!", Cli("container {\"command\":\"get\",\"container\":\"contacts\"}"));
            // Each document that get finds has a file of its own.
            File.Delete("contact-eve.json");
            Cli("container {\"command\":\"get\",\"container\":\"contacts\",\"id\":\"all\"}");
            // The file was deleted beforehand, so its content here proves that this run wrote it.
            Assert.Contains("Eve", File.ReadAllText("contact-eve.json"));

            Assert.Contains("New profile created with success!", Cli("profiles {\"command\":\"new\",\"name\":\"support\",\"description\":\"Help desk\"}"));
            Assert.Contains("Help desk", Cli("profiles {\"command\":\"show\",\"filter\":[\"all\"]}"));
            Assert.Contains("New user created with success!", Cli("users {\"command\":\"new\",\"user\":\"carl\",\"pwd\":\"carl-pwd\"}"));
            Assert.Contains("carl", Cli("users {\"command\":\"show\",\"filter\":[\"all\"]}"));
            // A user with no password is refused with a message, not created.
            Assert.Contains("A user must have at least a username and password", Cli("users {\"command\":\"new\",\"user\":\"dan\"}"));
        }

        [Fact]
        public void ShisVerbs()
        {
            // shis works from a user login; save false leaves the settings file as it is.
            Cli("login {\"user\":\"demo@ralsafen.example\",\"pwd\":\"demo-pwd\",\"save\":false}");
            // log lists the app's versions, and 0.9 is one of them at this point.
            Assert.Contains("0.9", Cli("shis {\"command\":\"log\",\"filter\":[\"welcome\"]}"));
            // The "-category" flag limits show to apps of that category.
            Assert.Contains("orders", Cli("shis {\"command\":\"show\",\"filter\":[\"-category\",\"shop\"]}"));
            Assert.Contains("welcome", Cli("shis {\"command\":\"show\"}"));
            // pull writes welcome.html, which the test overwrites before pushing. After the push
            // the store holds version 1.1, and the local copy demo-welcome.hx holds the pushed
            // content.
            Cli("shis {\"command\":\"pull\",\"filter\":[\"welcome\"]}");
            File.WriteAllText("welcome.html", "<h1>Pushed</h1>");
            Assert.Contains("App welcome successfully pushed.", Cli("shis {\"command\":\"push\",\"filter\":[\"welcome\"]}"));
            Assert.Contains("Pushed", File.ReadAllText("demo-welcome.hx"));
            // The version is compared to three decimal places because the store keeps it as a
            // number.
            Assert.Equal(1.1, (double)Backend.Find(Demo, "hoxshi", new { tag = "welcome" })["version"], 3);
            Assert.Contains("successfully pushed", Cli("shis {\"command\":\"edit\",\"filter\":[\"welcome\"]}"));
            Assert.Equal("yes", (string)Backend.Find(Demo, "hoxshi", new { tag = "welcome" })["edited"]);
            // revert with "-v 0.9" brings back that version's content, locally as well.
            Assert.Contains("welcome reverted to version 0.9", Cli("shis {\"command\":\"revert\",\"filter\":[\"welcome\",\"-v\",\"0.9\"]}"));
            Assert.Contains("<h1>Hello</h1>", File.ReadAllText("demo-welcome.hx"));
            // The first input line becomes the clone's title, and the empty lines accept the
            // defaults of the remaining prompts. The new tag "Sales" is found under "sales".
            Cli("shis {\"command\":\"clone\",\"filter\":[\"orders\"],\"newtag\":\"Sales\"}", "Sales list\n\n\n\n");
            Assert.Equal("Sales list", (string)Backend.Find(Demo, "hoxshi", new { tag = "sales" })["title"]);
            // publish reads five answers: three empty lines, then "Shop" and "5". The deployed
            // feature lands in hoxfeatures, which is read with the master key and is not yet
            // approved.
            Assert.Contains("successfully deployed", Cli("shis {\"command\":\"publish\",\"filter\":[\"sales\"],\"newtag\":\"salesapp\"}", "\n\n\nShop\n5\n"));
            Assert.False((bool)Backend.Find(Master, "hoxfeatures", new { tag = "salesapp" })["approved"]);
            Assert.Contains("has been deleted", Cli("shis {\"command\":\"delete\",\"filter\":[\"sales\"]}"));
        }

        [Fact]
        public void FeaturesArticlesDocumentsAndCustomers()
        {
            // The feature commands run under the master key, since the features live in its store.
            Cli("loginweb \"" + Master + "\"");
            Assert.Contains("contactform", Cli("features {\"command\":\"show\",\"filter\":[\"all\"]}"));
            Assert.Contains("contactform", Cli("features {\"command\":\"show\"}"));
            // Without a command, features prints nothing at all.
            Assert.Equal("", Cli("features {\"filter\":[\"all\"]}"));
            Cli("features {\"command\":\"pull\",\"filter\":[\"contactform\"]}");
            File.WriteAllText("contactform.html", "<form>New</form>");
            Assert.Contains("Feature contactform successfully pushed.", Cli("features {\"command\":\"push\",\"filter\":[\"contactform\"]}"));
            // After the push, log shows version 1.1.
            Assert.Contains("1.1", Cli("features {\"command\":\"log\",\"filter\":[\"contactform\"]}"));
            Assert.Contains("successfully pushed", Cli("features {\"command\":\"edit\",\"filter\":[\"contactform\"]}"));
            // With four empty answers the clone takes every default, and it is stored in hoxshi,
            // not in hoxfeatures.
            Cli("features {\"command\":\"clone\",\"filter\":[\"contactform\"],\"newtag\":\"mycontact\"}", "\n\n\n\n");
            Assert.NotNull(Backend.Find(Master, "hoxshi", new { tag = "mycontact" }));
            // The fifth answer, "9", becomes the new feature's price, which is stored as a string.
            Cli("features {\"command\":\"new\",\"filter\":[\"contactform\"],\"newtag\":\"contact2\"}", "\n\n\n\n9\n");
            Assert.Equal("9", (string)Backend.Find(Master, "hoxfeatures", new { tag = "contact2" })["price"]);
            // A revert without "-v" is only run here, not asserted.
            Cli("features {\"command\":\"revert\",\"filter\":[\"contactform\"]}");

            Cli("loginweb \"" + Demo + "\"");
            Assert.Contains("Hello world", Cli("articles {\"command\":\"show\",\"filter\":[\"all\"]}"));
            Assert.Contains("Hello world", Cli("articles {\"command\":\"show\"}"));
            // The filter "-tag" selects by tag, and it finds the same article as show with "all"
            // and show with no filter.
            Assert.Contains("Hello world", Cli("articles {\"command\":\"show\",\"filter\":[\"-tag\",\"hello\"]}"));
            Cli("articles {\"command\":\"pull\",\"filter\":[\"hello\"]}");
            File.WriteAllText("hello.html", "<p>Second</p>");
            Assert.Contains("Article hello successfully pushed.", Cli("articles {\"command\":\"push\",\"filter\":[\"hello\"]}"));
            Assert.Contains("hello reverted", Cli("articles {\"command\":\"revert\",\"filter\":[\"hello\"]}"));
            Assert.Contains("User guide", Cli("documents {\"command\":\"show\",\"filter\":[\"-category\",\"help\"]}"));
            Cli("documents {\"command\":\"pull\",\"filter\":[\"guide\"]}");
            // The document is pushed twice before version 1.2 is asked for below.
            Cli("documents {\"command\":\"push\",\"filter\":[\"guide\"]}");
            Cli("documents {\"command\":\"push\",\"filter\":[\"guide\"]}");
            Assert.Contains("User guide", Cli("documents {\"command\":\"show\",\"filter\":[\"guide\",\"-v\",\"1.2\"]}"));
            // Answers "Guide two" as the title and accepts the other defaults.
            Cli("documents {\"command\":\"clone\",\"filter\":[\"guide\"],\"newtag\":\"guide2\"}", "Guide two\n\n\n");
            Assert.Contains("has been deleted", Cli("documents {\"command\":\"delete\",\"filter\":[\"guide2\"]}"));

            Cli("loginweb \"" + Master + "\"");
            // Customers are managed with the master key, and show with id "all" lists every
            // customer.
            Assert.Contains("demo@ralsafen.example", Cli("customers {\"command\":\"show\",\"id\":\"all\"}"));
            // With id "all", the update runs in the contacts container of each customer, and the
            // demo key then reads the result.
            Cli("customers {\"command\":\"update\",\"id\":\"all\",\"container\":\"contacts\",\"filter\":{\"name\":\"Eve\"},\"field\":\"checked\",\"value\":\"yes\"}");
            Assert.Equal("yes", (string)Backend.Find(Demo, "contacts", new { name = "Eve" })["checked"]);
            // An update that fails (no field named) leaves the customers in place.
            Cli("customers {\"command\":\"update\",\"id\":\"all\",\"container\":\"contacts\",\"filter\":{\"name\":\"Eve\"},\"value\":\"no\"}");
            Assert.NotNull(Backend.Find(Master, "hoxcustomers", new { tag = "demo" }));
            Assert.Contains("Customer demo successfully pushed.", Cli("customers {\"command\":\"edit\",\"id\":\"cust-demo\"}"));
            // A delete that would remove several customers is refused as a whole.
            Assert.Contains("It isn't possible to delete more than 1 customer", Cli("customers {\"command\":\"delete\",\"id\":\"all\"}"));
            // Changing the customer directly in the store gives revert a newer version to undo,
            // and revert restores the earlier value "yes".
            var live = Backend.Find(Master, "hoxcustomers", new { tag = "demo" });
            live["edited"] = "later";
            new Ho(new Client.Factory("http", Master)).Update(new UpdateRequest("hoxcustomers", live));
            Assert.Contains("demo reverted", Cli("customers {\"command\":\"revert\",\"id\":\"all\",\"filter\":{\"tag\":\"demo\"}}"));
            Assert.Equal("yes", (string)Backend.Find(Master, "hoxcustomers", new { tag = "demo" })["edited"]);
        }

        [Fact]
        public void FilesUploadAndBackup()
        {
            Cli("loginweb \"" + Demo + "\"");
            var dir = Directory.CreateTempSubdirectory("outbox").FullName;
            File.WriteAllText(Path.Combine(dir, "one.txt"), "1");
            // The upload runs on a background thread, so the test can poll while it works, and the
            // thread can't keep the process alive. "ratainLimit" is the key the command reads.
            var upload = new Thread(() => Cli("files {\"command\":\"upload\",\"dir\":\"" + dir + "\",\"delete\":\"n\",\"ratainLimit\":\"0\"}")) { IsBackground = true };
            upload.Start();
            var done = Path.Combine(dir, "one.txt.done");
            // Waits at most 100 × 100 ms, about 10 seconds, for the ".done" marker that the upload
            // leaves next to each file it has sent.
            for (var i = 0; i < 100 && !File.Exists(done); i++) Thread.Sleep(100);
            Assert.True(File.Exists(done));
            // The uploaded file is kept under uploads, then the user's tag, then the name of the
            // source folder.
            Assert.True(File.Exists(Path.Combine("uploads", "demo", Path.GetFileName(dir), "one.txt")));

            var src = Directory.CreateTempSubdirectory("src").FullName;
            var dst = Directory.CreateTempSubdirectory("dst").FullName;
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "a");
            File.WriteAllText(Path.Combine(dst, "gone.txt"), "old");
            // backup copies the source tree, subfolders included, and reports the count. It also
            // removes destination files that the source lacks, which is why gone.txt disappears.
            Assert.Contains("1 files copied", Cli("files {\"command\":\"backup\",\"sourcePath\":\"" + src + "\",\"destinationPath\":\"" + dst + "\"}"));
            Assert.Equal("a", File.ReadAllText(Path.Combine(dst, "sub", "a.txt")));
            Assert.False(File.Exists(Path.Combine(dst, "gone.txt")));
        }
    }
}
