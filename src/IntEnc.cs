using System;
using UnityEngine;

/// <summary>
/// An int kept XOR-ed with a random per-instance key, so a memory scanner can't find the plain
/// value. Immutable: every conversion and operator makes a new instance, so IntEncZero can be shared.
/// </summary>
[Serializable]
public class IntEnc
{
    private static readonly System.Random keys = new System.Random();
    private static readonly IntEnc zero = new IntEnc(0);

    [SerializeField]
    private int encoded;
    [SerializeField]
    private int key;

    public static IntEnc IntEncZero
    {
        get { return zero; }
    }

    public IntEnc(int value)
    {
        lock (keys)
        {
            key = keys.Next(int.MinValue, int.MaxValue);
        }
        encoded = value ^ key;
    }

    public int GetValue()
    {
        return encoded ^ key;
    }

    /// <summary>
    /// Stores the value as a string under key in SPlayerPrefs.
    /// </summary>
    public void SerializeStr(string key)
    {
        SPlayerPrefs.SetString(key, GetValue().ToString());
    }

    /// <summary>
    /// Reads what SerializeStr stored under key; a missing or unreadable value gives defaultValue.
    /// </summary>
    public static IntEnc DeSerializeFromStr(string key, int defaultValue)
    {
        int value;
        if (!int.TryParse(SPlayerPrefs.GetString(key, string.Empty), out value))
        {
            value = defaultValue;
        }
        return new IntEnc(value);
    }

    public static implicit operator int(IntEnc v)
    {
        return v.GetValue();
    }

    public static implicit operator IntEnc(int v)
    {
        return new IntEnc(v);
    }

    // Truncates toward zero, as an (int) cast does.
    public static implicit operator IntEnc(float v)
    {
        return new IntEnc((int)v);
    }

    public static bool operator ==(IntEnc a, IntEnc b)
    {
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return ReferenceEquals(a, b);
        }
        return a.GetValue() == b.GetValue();
    }

    public static bool operator !=(IntEnc a, IntEnc b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        IntEnc other = obj as IntEnc;
        return !ReferenceEquals(other, null) && other.GetValue() == GetValue();
    }

    public override int GetHashCode()
    {
        return GetValue();
    }

    public override string ToString()
    {
        return GetValue().ToString();
    }
}
