/*
 * Lets Unity serialize a Dictionary by copying its entries into two parallel lists before
 * serialization and rebuilding the dictionary from them afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TKey> keys = new List<TKey>();

    [SerializeField]
    private List<TValue> values = new List<TValue>();

    public void OnBeforeSerialize()
    {
        this.keys.Clear();
        this.values.Clear();
        foreach (KeyValuePair<TKey, TValue> entry in this)
        {
            this.keys.Add(entry.Key);
            this.values.Add(entry.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        // The count check runs after Clear, so a mismatch leaves the dictionary empty when it
        // throws.
        this.Clear();
        if (this.keys.Count != this.values.Count)
        {
            throw new Exception(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", this.keys.Count, this.values.Count));
        }
        for (int i = 0; i < this.keys.Count; i++)
        {
            // Add throws on a repeated key, so duplicate keys in the stored lists fail here.
            this.Add(this.keys[i], this.values[i]);
        }
    }
}
