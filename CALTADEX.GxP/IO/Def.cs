using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CALTADEX.IO
{
    /// <summary>
    /// Settings kept in a file as key=value lines. Every read and write goes to the file, so
    /// processes sharing it see each other's changes.
    /// </summary>
    public class Def
    {
        readonly string path;
        readonly object gate = new object();

        public Def(string path)
        {
            this.path = path;
        }

        Dictionary<string, string> load()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
                {
                    var eq = line.IndexOf('=');
                    if (eq > 0)
                        values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            return values;
        }

        /// <summary>
        /// The value, or null when the key is not set.
        /// </summary>
        public string get(string key)
        {
            lock (gate)
                return load().TryGetValue(key, out var v) ? v : null;
        }

        /// <summary>
        /// Sets and saves the value; null removes the key.
        /// </summary>
        public void set(string key, string value)
        {
            lock (gate)
            {
                var values = load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllLines(path, values.Select(kv => $"{kv.Key}={kv.Value}"));
            }
        }
    }
}
