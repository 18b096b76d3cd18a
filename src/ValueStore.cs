/*
 * Persists settings as key=value text lines in one file. The dictionary is filled from the file on
 * the first use of Values, and every store rewrites the whole file from that dictionary. After the
 * first read, the file mirrors the dictionary, not any later outside edits. Only LoadString and
 * StoreString lock the instance; the typed methods convert through them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AudioRecorderFree
{
    /// <summary>
    /// Keeps the settings as "key=value" lines in one file; each store writes the file at once.
    /// </summary>
    public class ValueStore
    {
        private readonly string file;
        private Dictionary<string, string> values;

        public ValueStore(string file)
        {
            this.file = file;
        }

        private Dictionary<string, string> Values
        {
            get
            {
                // Values takes no lock of its own; every caller reaches it inside lock(this).
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            int pos = line.IndexOf('=');
                            // Splits at the first '=', so a=b=c gives key a and value b=c. Lines
                            // without '=', or starting with it, are skipped, and a repeated key
                            // keeps its last value.
                            if (pos > 0) values[line.Substring(0, pos)] = line.Substring(pos + 1);
                        }
                    }
                }
                return values;
            }
        }

        public string LoadString(string key, string def)
        {
            lock (this)
            {
                string value;
                return Values.TryGetValue(key, out value) ? value : def;
            }
        }

        public bool LoadBool(string key, bool def)
        {
            bool value;
            return bool.TryParse(LoadString(key, ""), out value) ? value : def;
        }

        public int LoadInt(string key, int def)
        {
            int value;
            return int.TryParse(LoadString(key, ""), out value) ? value : def;
        }

        public void StoreString(string key, string value)
        {
            lock (this)
            {
                // Null is stored as an empty string. LoadString returns that string as is, but the
                // typed loaders treat it as missing and return their default.
                Values[key] = value ?? "";
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> pair in Values) lines.Add(pair.Key + "=" + pair.Value);
                File.WriteAllLines(file, lines);
            }
        }

        public void StoreBool(string key, bool value)
        {
            StoreString(key, value.ToString());
        }

        public void StoreInt(string key, int value)
        {
            StoreString(key, value.ToString());
        }
    }
}
