using RalsaFen.Client.Common;

namespace RalsaFen.Cli
{
    /// <summary>
    /// A typed command, as MegaFactory hands it out; the request is the JSON text of the command's
    /// words.
    /// </summary>
    public interface ICmd
    {
        void Run(string request, bool spin = true);
        BasicResponse Get(string request, bool spin = true);
        SearchResult Search(string request, bool spin = true);
    }
}
