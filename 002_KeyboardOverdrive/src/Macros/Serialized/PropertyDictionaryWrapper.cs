/*
 * Get and set helpers over a string-to-string dictionary. Reads return the caller's default when a
 * key is absent, and SetValue adds or overwrites a key.
 */
using System;
using System.Collections.Generic;

namespace KeyboardOverdrive.Macros.Serialized
{
    public class PropertyDictionaryWrapper
    {
        public Dictionary<string, string> WrappedDictionary { get; set; }

        public PropertyDictionaryWrapper(Dictionary<string, string> dictionary)
        {
            WrappedDictionary = dictionary;
        }

        public string GetValue(string key)
        {
            // An absent key yields null.
            return GetValue(key, null);
        }

        public string GetValue(string key, string defaultValue)
        {
            if (WrappedDictionary.ContainsKey(key))
                return WrappedDictionary[key];
            else
                return defaultValue;
        }

        public bool GetBooleanValue(string key, bool defaultValue)
        {
            // Stored text goes through Convert.ToBoolean, so "True" or "false" parse but other
            // text throws FormatException.
            if (WrappedDictionary.ContainsKey(key))
                return Convert.ToBoolean(WrappedDictionary[key]);
            else
                return defaultValue;
        }

        public void SetValue(string key, string value)
        {
            if (WrappedDictionary.ContainsKey(key))
                WrappedDictionary[key] = value;
            else
                WrappedDictionary.Add(key, value);
        }
    }
}
