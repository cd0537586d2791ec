/*
 * Stores string-keyed values as a serializable list of pairs and builds a fresh Dictionary from
 * them on each ToDictionary call; with duplicate keys, the later pair wins.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableDictionary<TValue>
{
    [SerializeField]
    private List<SerializableKeyValuePair> pairs = new();
    [System.Serializable]
    public class SerializableKeyValuePair
    {
        public string Key;
        public TValue Value;
    }

    public Dictionary<string, TValue> ToDictionary()
    {
        Dictionary<string, TValue> dict = new Dictionary<string, TValue>();
        foreach (SerializableKeyValuePair pair in pairs)
        {
            dict[pair.Key] = pair.Value;
        }
        return dict;
    }
}
