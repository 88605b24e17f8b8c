namespace TelvoZo.V4
{
    /// <summary>
    /// Links to the legal documents.
    /// </summary>
    public class Docs
    {
        public string useragreement { get; set; }
        public string privacypolicy { get; set; }
    }
}
