namespace Norviren.net.Installer.Helpers
{
    /// <summary>
    /// A notice of the download server, written for the users of one feature version.
    /// </summary>
    public class MIBERIONotice
    {
        public int Feature { get; set; }
        public string Version { get; set; }
        public string Text { get; set; }
    }
}
