namespace Evmeria.HMPro.Client
{
    /// <summary>
    /// A culture of the language list: its name (id) and its label (value).
    /// </summary>
    public class Language
    {
        public string id { get; set; }
        public string value { get; set; }
    }
}
