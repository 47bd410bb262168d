namespace RalsaFen.Client.Common
{
    /// <summary>A list of channels available to transport data</summary>
	public enum TransportChannel
	{
        ///<summary>Use the remote message queue</summary>
        MQ,
        ///<summary>Use Http channel to contact the server</summary>
        Http
	}
}
