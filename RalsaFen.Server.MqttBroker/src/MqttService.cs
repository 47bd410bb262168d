/*
 * Runs an MQTT broker, started by the constructor, that admits a client only when its id has ten
 * or more characters and its username and password match the given pair; a failed start leaves
 * mqttServer null.
 */
using System;
using MQTTnet;
using MQTTnet.Server;
using MQTTnet.Protocol;

namespace RalsaFen.Server.MqttBroker
{
	public class MqttService
	{
        public IMqttServer mqttServer { get; set; }

		public MqttService(string user, string pwd, int port)
		{

			try
			{
				mqttServer = new MqttFactory().CreateMqttServer();

				var optionsBuilder = new MqttServerOptionsBuilder().
						WithConnectionBacklog(100).
						WithDefaultEndpointPort(port).
						WithConnectionValidator(
							c => {
								// Checked first, so a nine-character id is refused even with
								// correct credentials.
								if (c.ClientId.Length < 10)
								{
									c.ReturnCode = MqttConnectReturnCode.ConnectionRefusedIdentifierRejected;
									return;
								}

								if (c.Username != user)
								{
									c.ReturnCode = MqttConnectReturnCode.ConnectionRefusedBadUsernameOrPassword;
									return;
								}

								if (c.Password != pwd)
								{
									c.ReturnCode = MqttConnectReturnCode.ConnectionRefusedBadUsernameOrPassword;
									return;
								}

								Console.WriteLine($"User authenticated {c.Username}");
								c.ReturnCode = MqttConnectReturnCode.ConnectionAccepted;
						}
						);
				// Waits for the start, so that a failure (a port in use) is caught here.
				mqttServer.StartAsync(optionsBuilder.Build()).GetAwaiter().GetResult();
			}
			catch
            {
				// Any startup exception ends here, and null is what Status reports as not running.
				mqttServer = null;
            }
		}
		public bool Status()
        {
			// True once the broker has started listening.
			return mqttServer != null;
        }
		public void Stop()
        {
			// Needs a started broker, since mqttServer is null after a failed start; the returned
			// task is not awaited, so shutdown may still be in progress when this returns.
			mqttServer.StopAsync();
		}
	}
}
