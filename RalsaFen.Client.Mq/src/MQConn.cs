/*
 * Wraps one RabbitMQ channel for request/reply calls: Get sends a UTF-8 request through
 * SimpleRpcClient and deserializes the JSON reply, making up to three attempts. Each failed
 * attempt publishes a JSON error record to the "Error" exchange on the same channel. Dispose
 * closes only the channel, not the connection.
 */
using RalsaFen.Client;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.MessagePatterns;
using System;
using System.Text;

namespace RalsaFen.Client
{
	public class MQConn : IDisposable
	{
		internal ConnectionFactory factory;
		internal IConnection connection;
		internal IModel ch;
		public object Response { get; set; }
		public bool HasResponse { get; set; }

		public MQConn(ConnectionFactory factory, IConnection connection)
		{
			this.factory = factory;
			this.connection = connection;
			ch = connection.CreateModel();
			// Prefetch of 1 limits this channel to one unacknowledged delivery at a time.
			ch.BasicQos(0, 1, false);

		}

		public object Get(string queue, string content)
		{
			using (var client = new SimpleRpcClient(ch, queue))
			{
				client.TimeoutMilliseconds = 30000;
				
				for (var retry = 0; retry < 3; retry++)
				{
					try
					{
						var res = client.Call(Encoding.UTF8.GetBytes(content));
						// An empty reply is treated as a timeout, so the catch reports it and the
						// loop tries again.
						if (res.Length > 0)
						{
							var response = Encoding.UTF8.GetString(res);
							if (!string.IsNullOrEmpty(response))
							{
								return JsonConvert.DeserializeObject(response);
							}
							else { throw new TimeoutException("empty str"); }
						}
						else
						{
							throw new TimeoutException("empty bytes");
						}
					}
					catch (Exception e)
					{
						Publish("Error", "Error", 
							JsonConvert.SerializeObject(
								new
								{
									Exception = $"RPC Timeout - {e.Message}",
									ErrorType = 1,
									Count = retry,
									Date = DateTime.Now,
								}),
							true, false);
					}
				}
			}

			// Callers get null, not an exception, after all attempts fail.
			return null;
		}

		private bool Publish(string exchange, string queue, string content, bool durable = true, bool autoDel = true)
		{
			try
			{
				ch.ExchangeDeclare(exchange, "topic", durable, autoDel);
				if (!string.IsNullOrEmpty(queue))
				{
					ch.QueueDeclare(queue, durable, false, autoDel);
					ch.QueueBind(queue, exchange, "");
				}
				var body = Encoding.UTF8.GetBytes(content);

				ch.BasicPublish(exchange, "", null, body);

				return true;
			}
			catch (Exception)
			{
				// Failures are swallowed, so error reporting never breaks Get's retry loop.
				return false;
			}
		}
		public void Dispose()
		{
			ch.Dispose();
		}
	}
}
