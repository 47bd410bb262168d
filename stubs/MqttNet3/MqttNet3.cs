// Stand-in for the MQTTnet 3 API that 009's MqttService is written against (MqttFactory,
// IMqttServer, WithConnectionValidator); only MQTTnet 5 is served here, and these members hand on
// to its MqttServer. Compiled into the broker project, so MqttService.cs stays as it is.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttServer CreateMqttServer() => new MqttServer3();
    }
}

namespace MQTTnet.Server
{
    public interface IMqttServer
    {
        Task StartAsync(MqttServerOptions options);
        Task StopAsync();
    }

    /// <summary>
    /// What the validator reads of a connecting client, and the return code it sets.
    /// </summary>
    public class MqttConnectionValidatorContext
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public MqttConnectReturnCode ReturnCode { get; set; } = MqttConnectReturnCode.ConnectionAccepted;
    }

    public static class MqttServerOptionsBuilderExtensions
    {
        internal static readonly ConditionalWeakTable<MqttServerOptions, Action<MqttConnectionValidatorContext>> Validators =
            new ConditionalWeakTable<MqttServerOptions, Action<MqttConnectionValidatorContext>>();

        /// <summary>
        /// Keeps the validator with the builder's options, which Build hands out.
        /// </summary>
        public static MqttServerOptionsBuilder WithConnectionValidator(this MqttServerOptionsBuilder builder,
            Action<MqttConnectionValidatorContext> validator)
        {
            Validators.AddOrUpdate(builder.Build(), validator);
            return builder;
        }
    }

    internal class MqttServer3 : IMqttServer
    {
        private MqttServer server;

        public Task StartAsync(MqttServerOptions options)
        {
            // MQTTnet 3 listened on the default endpoint unless told otherwise; MQTTnet 5 must be told.
            options.DefaultEndpointOptions.IsEnabled = true;
            server = new MqttServerFactory().CreateMqttServer(options);
            if (MqttServerOptionsBuilderExtensions.Validators.TryGetValue(options, out var validator))
            {
                server.ValidatingConnectionAsync += e =>
                {
                    var c = new MqttConnectionValidatorContext { ClientId = e.ClientId, Username = e.UserName, Password = e.Password };
                    validator(c);
                    e.ReasonCode = c.ReturnCode switch
                    {
                        MqttConnectReturnCode.ConnectionAccepted => MqttConnectReasonCode.Success,
                        MqttConnectReturnCode.ConnectionRefusedIdentifierRejected => MqttConnectReasonCode.ClientIdentifierNotValid,
                        MqttConnectReturnCode.ConnectionRefusedBadUsernameOrPassword => MqttConnectReasonCode.BadUserNameOrPassword,
                        MqttConnectReturnCode.ConnectionRefusedNotAuthorized => MqttConnectReasonCode.NotAuthorized,
                        _ => MqttConnectReasonCode.ServerUnavailable
                    };
                    return Task.CompletedTask;
                };
            }
            return server.StartAsync();
        }

        public Task StopAsync() => server.StopAsync();
    }
}
