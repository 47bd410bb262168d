namespace RalsaFen.Cli
{
    /// <summary>
    /// Default search options: an empty filter, which matches every document of the container.
    /// </summary>
    public class SearchOptions
    {
    }
}
