namespace RalsaFen.Local.Api.Models
{
    /// <summary>
    /// An app's page as the views show it: its combined html, the ng-init of its tag and the alias.
    /// </summary>
    public class HoxForm
    {
        public string Html { get; set; }
        public string TagInit { get; set; }
        public string Alias { get; set; }
        public bool IsLoginPage { get; set; }
    }
}
