using System;
using System.Collections.Generic;
using System.IO;

namespace pelnovel
{
    /// <summary>
    /// The texts of one product's messages, from the plain file "name.messages" beside this library:
    /// one "key=text" a line. A key with no text, or no file, gives the key itself.
    /// </summary>
    public class CSLocalization
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public CSLocalization(string name)
        {
            // CodeBase is where the library was loaded from, also when the host runs a shadow copy.
            var library = new Uri(typeof(CSLocalization).Assembly.CodeBase).LocalPath;
            var path = Path.Combine(Path.GetDirectoryName(library), name + ".messages");
            if (!File.Exists(path))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(path))
            {
                var separator = line.IndexOf('=');
                if (separator > 0)
                {
                    _texts[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
        }

        public string GetText(string key)
        {
            return _texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
