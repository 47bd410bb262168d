namespace RalsaFen.Local.Api.Models
{
    /// <summary>
    /// The alias and tag that a login or register page posts to.
    /// </summary>
    public class PWiForm
    {
        public string Alias { get; set; }
        public string Tag { get; set; }
    }
}
