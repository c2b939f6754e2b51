using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALTADEX.f;

namespace CALTADEX.GxP.Lib
{
    /// <summary>
    /// The server's settings, kept as server.config in the secure folder.
    /// </summary>
    public record Config
    {
        public const int defaultPort = 17080;

        public int port { get; init; } = defaultPort;
        public bool https { get; init; }
        public bool local { get; init; }
        public bool launchOnStartup { get; init; }
        /// <summary>
        /// Overflow folders, in the order they were added.
        /// </summary>
        public string[] archiveVolumes { get; init; } = new string[0];

        /// <summary>
        /// The file's settings; a missing file or value gives the default.
        /// </summary>
        public static Config read(string path)
        {
            if (!File.Exists(path))
                return new Config();
            var root = XDocument.Load(path).Root;
            bool flag(string name) => bool.TryParse((string)root.Element(name), out var v) && v;
            return new Config
            {
                port = Parse.int_32((string)root.Element("port"), defaultPort),
                https = flag("https"),
                local = flag("local"),
                launchOnStartup = flag("launchOnStartup"),
                archiveVolumes = root.Element("archiveVolumes")?.Elements("volume").Select(x => x.Value).ToArray() ?? new string[0],
            };
        }

        public static XDocument xml(Config c)
        {
            return new XDocument(new XElement("config",
                new XElement("port", c.port),
                new XElement("https", c.https),
                new XElement("local", c.local),
                new XElement("launchOnStartup", c.launchOnStartup),
                new XElement("archiveVolumes", c.archiveVolumes.Select(v => new XElement("volume", v)))));
        }
    }
}
