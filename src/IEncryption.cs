/// <summary>
/// A string cipher; SPlayerPrefs stores its values through one.
/// </summary>
public interface IEncryption
{
    string Encrypt(string plainText, string password);
    bool TryDecrypt(string cipherText, string password, out string plainText);
}
