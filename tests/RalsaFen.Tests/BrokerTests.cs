/*
 * Starts a real MQTT broker through MqttService on a fixed local port and drives it with MQTTnet
 * clients speaking protocol 3.1.1. The test checks that the broker's connection validator turns a
 * bad client id, a bad user name or a bad password into the matching client-side result code. It
 * also checks that a second broker on the same port reports failure, and that the port refuses
 * connections once the first broker is stopped.
 */
using System.Threading.Tasks;
using MQTTnet;
using RalsaFen.Server.MqttBroker;
using Xunit;

namespace RalsaFen.Tests
{
    public class BrokerTests
    {
        /// <summary>
        /// Connects with the given id and credentials and publishes one message only when the
        /// broker accepts. It returns the connect result code; the using block disposes the client
        /// on every path out.
        /// </summary>
        private static async Task<MqttClientConnectResultCode> Connect(int port, string id, string user, string pwd)
        {
            using (var client = new MqttClientFactory().CreateMqttClient())
            {
                var options = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId(id)
                    .WithCredentials(user, pwd).WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311).Build();
                var result = await client.ConnectAsync(options);
                if (result.ResultCode == MqttClientConnectResultCode.Success)
                    await client.PublishStringAsync("ralsafen/test", "hello");
                return result.ResultCode;
            }
        }

        [Fact]
        public async Task BrokerChecksClientIdUserAndPassword()
        {
            var service = new MqttService("broker-user", "broker-pwd", 18830);
            Assert.True(service.Status());
            // Gives the listener time to come up before the first connect, so a slow start is not
            // mistaken for a refusal.
            await Task.Delay(500);
            Assert.Equal(MqttClientConnectResultCode.Success, await Connect(18830, "ralsafen-client", "broker-user", "broker-pwd"));
            // The credentials here are the good ones, so this refusal comes from the client id
            // alone.
            Assert.Equal(MqttClientConnectResultCode.ClientIdentifierNotValid, await Connect(18830, "short", "broker-user", "broker-pwd"));
            Assert.Equal(MqttClientConnectResultCode.BadUserNameOrPassword, await Connect(18830, "ralsafen-client", "intruder", "broker-pwd"));
            Assert.Equal(MqttClientConnectResultCode.BadUserNameOrPassword, await Connect(18830, "ralsafen-client", "broker-user", "guess"));
            // A second broker on the port in use does not start.
            Assert.False(new MqttService("broker-user", "broker-pwd", 18830).Status());
            service.Stop();
            // After Stop nothing listens on the port, so the connect throws instead of returning a
            // result code; the pause lets the listener close first.
            await Task.Delay(500);
            await Assert.ThrowsAnyAsync<System.Exception>(() => Connect(18830, "ralsafen-client", "broker-user", "broker-pwd"));
        }
    }
}
