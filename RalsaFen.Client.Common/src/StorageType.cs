namespace RalsaFen.Client.Common
{
    /// <summary>
    /// Defines the list of available storage types
    /// </summary>
	public enum StorageType
	{
        ///<summary>A SQL database on mysql</summary>
        Mysql,
        ///<summary>A no-SQL database on MongoDB</summary>
        MongoDB,
        ///<summary>The local store of this machine's back-end</summary>
        local,
        ///<summary>The HoxDb api itself</summary>
        HoxDbApi,
        ///<summary>A document database on RavenDB</summary>
        RavenDb
	}
}
