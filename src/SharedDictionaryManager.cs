using System;
using System.Collections.Generic;
using System.Windows;

namespace TeltaTro.RasterEngine.UI.Common
{
    /// <summary>
    /// Loads each resource dictionary once, so that every control that merges it shares one copy.
    /// </summary>
    public static class SharedDictionaryManager
    {
        private static readonly Dictionary<string, ResourceDictionary> dictionaries = new Dictionary<string, ResourceDictionary>();

        public static ResourceDictionary SharedDictionary(string uri)
        {
            ResourceDictionary dictionary;
            if (!dictionaries.TryGetValue(uri, out dictionary))
            {
                dictionary = new ResourceDictionary { Source = new Uri(uri, UriKind.Relative) };
                dictionaries.Add(uri, dictionary);
            }
            return dictionary;
        }
    }
}
