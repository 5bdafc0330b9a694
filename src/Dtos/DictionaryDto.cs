using System;
using System.Collections.Generic;

namespace SniperRemote.Dtos {
    /// <summary>
    /// A dictionary in the form JsonUtility can serialize: the keys and the values as two lists of
    /// the same length, the value at each index belonging to the key at that index.
    /// </summary>
    [Serializable]
    public class DictionaryDto<T> {
        public List<string> keys = new List<string>();
        public List<T> values = new List<T>();

        public DictionaryDto() { }

        public DictionaryDto(Dictionary<string, T> dictionary) {
            foreach (var kv in dictionary) {
                keys.Add(kv.Key);
                values.Add(kv.Value);
            }
        }

        public Dictionary<string, T> ToDictionary() {
            var dictionary = new Dictionary<string, T>(keys.Count);
            foreach (var kv in MakeEnumerable()) {
                dictionary[kv.Key] = kv.Value;
            }
            return dictionary;
        }

        public IEnumerable<KeyValuePair<string, T>> MakeEnumerable() {
            for (int i = 0; i < keys.Count; ++i) {
                yield return new KeyValuePair<string, T>(keys[i], values[i]);
            }
        }
    }
}
