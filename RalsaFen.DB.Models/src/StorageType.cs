/*
 * Lists the two storage backends, Mysql and MongoDB, as enum values.
 */
namespace RalsaFen.DB.Models
{
    public enum StorageType
    {
        Mysql,MongoDB
    }
}
