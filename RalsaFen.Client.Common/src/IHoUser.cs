namespace RalsaFen.Client.Common
{
    /// <summary>
    /// Operations on the users of the service
    /// </summary>
    public interface IHoUser
    {
        ///<summary>Add a user</summary>
        BasicResponse Add(object document);
        ///<summary>Delete a user</summary>
        BasicResponse Delete(object document);
        ///<summary>Update a user</summary>
        BasicResponse Update(object document);
        /// <summary>
        /// Unlike the other operations, this returns a search result rather than a basic response.
        /// </summary>
        SearchResult List(object document);
    }
}
