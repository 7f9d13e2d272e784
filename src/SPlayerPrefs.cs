using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// PlayerPrefs for the data a cheater would edit (currencies, progress, purchases). Each value is
/// encrypted with its type and key through IEncryption and kept in PlayerPrefs under a hashed,
/// prefixed key, so a value that doesn't decrypt, was moved from another key or has another type
/// reads as the default.
/// </summary>
public static class SPlayerPrefs
{
    private const string prefix = "sp_";
    private const string password = "srmo.prefs";
    private static readonly IEncryption encryption = new DESEncryptionWithGenIV();

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        int value;
        return int.TryParse(Read(key, "i"), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        Write(key, "i", value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue)
    {
        float value;
        return float.TryParse(Read(key, "f"), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        Write(key, "f", value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    public static string GetString(string key, string defaultValue)
    {
        return Read(key, "s") ?? defaultValue;
    }

    public static void SetString(string key, string value)
    {
        Write(key, "s", value);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Deletes every stored key, the plain PlayerPrefs keys too, as PlayerPrefs.DeleteAll does.
    /// </summary>
    public static void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
    }

    private static string Read(string key, string type)
    {
        string header = type + "|" + key + "|";
        string plain;
        if (encryption.TryDecrypt(PlayerPrefs.GetString(StoredKey(key), string.Empty), password, out plain) && plain.StartsWith(header, StringComparison.Ordinal))
        {
            return plain.Substring(header.Length);
        }
        return null;
    }

    private static void Write(string key, string type, string value)
    {
        PlayerPrefs.SetString(StoredKey(key), encryption.Encrypt(type + "|" + key + "|" + value, password));
    }

    private static string StoredKey(string key)
    {
        return prefix + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(key)));
    }
}
