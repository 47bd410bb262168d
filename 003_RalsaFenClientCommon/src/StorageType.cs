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
        MongoDB
	}
}
