using System.Collections.Generic;

namespace App.Messages
{
    /// <summary>
    /// The variables a TerminalSession hands over: values by type (the key) and name (the item).
    /// </summary>
    public class ConfigStore
    {
        private Dictionary<string, Dictionary<string, string>> values = new Dictionary<string, Dictionary<string, string>>();

        public void Clear()
        {
            this.values.Clear();
        }

        public string[] GetKeys()
        {
            // A copy of the keys: a later Add or Clear does not change the returned array.
            return new List<string>(this.values.Keys).ToArray();
        }

        public string[] GetItems(string key)
        {
            // A key never added throws KeyNotFoundException.
            return new List<string>(this.values[key].Keys).ToArray();
        }

        public string GetValue(string key, string item)
        {
            // Throws KeyNotFoundException when either the key or the item is missing.
            return this.values[key][item];
        }

        public void Add(string key, string item, string value)
        {
            if (!this.values.ContainsKey(key))
            {
                this.values[key] = new Dictionary<string, string>();
            }
            // An existing key and item has its value replaced.
            this.values[key][item] = value;
        }
    }
}
