/*
 * Runs one insert, search, delete and count script through two clients. One comes from the current
 * assembly's Factory in "mqtt" mode; the other comes from the assembly reached through the mq
 * extern alias. The file also checks that the queue and exchange readers hand broker messages to a
 * callback. Those tests publish over their own RabbitMQ connection, so each message goes through
 * the broker. They block on a ManualResetEventSlim until the handler, which runs on the consumer's
 * thread, signals. The "backend" collection keeps xUnit from running these tests in parallel with
 * the others in that collection.
 */
extern alias mq;
using System;
using System.IO;
using System.Text;
using System.Threading;
using RabbitMQ.Client;
using RalsaFen.Client;
using RalsaFen.Client.Common;
using Xunit;

namespace RalsaFen.Tests
{
    [Collection("backend")]
    public class MqTests
    {
        /// <summary>
        /// The script needs mqitems to be empty at the start, because the Count assert expects
        /// exactly "1" after one of the two added rows is deleted. A failing assert stops before
        /// the final delete and leaves rows behind, which would break that Count in the next run.
        /// </summary>
        private static void CrudInARow(IFactory fac)
        {
            var ho = new Ho(fac);
            var added = ho.Add(new InsertRequest("mqitems", new { name = "first" }));
            Assert.True(added.Success, added.Error);
            Assert.True(ho.Add(new InsertRequest("mqitems", new { name = "second" })).Success);
            // The search filters on the _id that Add returned as its Result, not on the name.
            var found = ho.Search(new SearchRequest("mqitems", new { _id = added.Result }));
            Assert.True(found.Success, found.Error);
            Assert.Equal("first", (string)found.Results[0].name);
            // Deleting by name is expected to report the number of rows removed, as the string
            // "1".
            Assert.Equal("1", ho.Delete(new SearchRequest("mqitems", new { name = "first" })).Result);
            Assert.Equal("1", ho.Count(new SearchRequest("mqitems", null)).Message);
            ho.Delete(new SearchRequest("mqitems", new { name = "second" }));
        }

        [Fact]
        public void FactoryMqttServesCallAfterCall()
        {
            CrudInARow(new Factory("mqtt"));
            // A refused connection answers Success false and leaves nothing to dispose.
            var refused = new HxMQClient(StorageType.local, HConfig.CheckConfig(), "nobody", "none", "/");
            Assert.False(refused.BasicCall("Ho", "Count", new { container = "mqitems" }).Success);
            refused.Dispose();
        }

        [Fact]
        public void FactoryOf008ServesCallAfterCall() => CrudInARow(new mq::RalsaFen.Client.Factory());

        /// <summary>
        /// Gives the tests a broker connection of their own, apart from the clients under test, so
        /// publishing and declaring never go through the code being tested.
        /// </summary>
        private static ConnectionFactory Rabbit() =>
            new ConnectionFactory { HostName = "127.0.0.1", UserName = "mqls", Password = "<mq-password>" };

        [Fact]
        public void ReadQueueToEventHandsTheMessageToTheHandler()
        {
            var client = new Factory("mqtt").Client;
            string got = null;
            var done = new ManualResetEventSlim();
            // The channel is captured before reading starts, so the IsClosed check after Dispose
            // looks at this original channel.
            var first = client.svc.ch;
            // The handler stores the decoded body before it calls Set, so once Wait returns true
            // the test thread reads the finished string.
            client.ReadQueueToEvent("ralsafen.test.queue", "/", (s, e) => { got = Encoding.UTF8.GetString(e.Body); done.Set(); });
            using (var conn = Rabbit().CreateConnection())
            using (var ch = conn.CreateModel())
            {
                // Publishing to the default exchange with the queue name as the routing key
                // delivers straight to that queue.
                ch.BasicPublish("", "ralsafen.test.queue", null, Encoding.UTF8.GetBytes("to the queue"));
                // All three flags are false, so this queue outlives the connection about to be
                // disposed and keeps these flags when the client later reads it.
                ch.QueueDeclare("ralsafen.test.transient", false, false, false, null);
            }
            // Ten seconds is the upper bound; false means the handler was never called.
            Assert.True(done.Wait(10000));
            Assert.Equal("to the queue", got);
            // Disposing closes the channel that the client was made with.
            client.svc.Dispose();
            Assert.True(first.IsClosed);

            // A queue that exists with other flags can't be read, and that is said.
            var output = new StringWriter();
            var oldOut = Console.Out;
            // The failure is written to the console and the read must return without throwing. The
            // finally restores the original writer even if it does throw.
            Console.SetOut(output);
            try { new Factory("mqtt").Client.ReadQueueToEvent("ralsafen.test.transient", "/", (s, e) => { }); }
            finally { Console.SetOut(oldOut); }
            Assert.Contains("PRECONDITION_FAILED", output.ToString());
        }

        [Fact]
        public void ReadToEventHandsAnExchangeMessageToTheHandler()
        {
            var client = new Factory("mqtt").Client;
            string got = null;
            var done = new ManualResetEventSlim();
            var first = client.svc.ch;
            // The exchange is fanout, so the publish below still reaches the bound queue with an
            // empty routing key.
            client.ReadToEvent("ralsafen.test.exchange", "ralsafen.test.bound", "/", (s, e) => { got = Encoding.UTF8.GetString(e.Body); done.Set(); }, "fanout", true);
            using (var conn = Rabbit().CreateConnection())
            using (var ch = conn.CreateModel())
                ch.BasicPublish("ralsafen.test.exchange", "", null, Encoding.UTF8.GetBytes("to the exchange"));
            Assert.True(done.Wait(10000));
            Assert.Equal("to the exchange", got);
            client.svc.Dispose();
            Assert.True(first.IsClosed);
        }
    }
}
