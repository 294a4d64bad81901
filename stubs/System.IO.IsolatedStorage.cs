// Stand-in for the Windows Phone platform's IsolatedStorageSettings: the app's key-value settings.
// Save writes them to ApplicationSettings.xml beside the running program, each value with
// DataContractSerializer, and the next process that starts reads them back.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        /// <summary>
        /// The platform keeps these settings in the app's own isolated store. This stub's file sits
        /// beside the running program, so every process started from that folder reads and
        /// overwrites the same settings.
        /// </summary>
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "ApplicationSettings.xml");

        static IsolatedStorageSettings applicationSettings;

        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public void Clear()
        {
            values.Clear();
        }

        public void Save()
        {
            var root = new XElement("settings");
            foreach (var entry in values)
            {
                var element = new XElement("entry",
                    new XAttribute("key", entry.Key),
                    new XAttribute("type", entry.Value.GetType().AssemblyQualifiedName));
                using (var writer = element.CreateWriter())
                {
                    new DataContractSerializer(entry.Value.GetType()).WriteObject(writer, entry.Value);
                }
                root.Add(element);
            }
            root.Save(path);
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            if (File.Exists(path))
            {
                foreach (var element in XElement.Load(path).Elements("entry"))
                {
                    var type = Type.GetType((string)element.Attribute("type"), true);
                    using (var reader = element.Elements().First().CreateReader())
                    {
                        settings.values[(string)element.Attribute("key")] = new DataContractSerializer(type).ReadObject(reader);
                    }
                }
            }
            return settings;
        }
    }
}
