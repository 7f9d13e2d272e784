/*
 * Encrypts strings with DES, using a key and IV that both come from the password. PBKDF2 with
 * SHA-256, 1000 iterations and the fixed salt yields 16 bytes: the first 8 are the key and the
 * last 8 are the IV. Encrypt turns UTF-8 text into Base64 ciphertext. TryDecrypt reverses it and
 * reports failure through its return value instead of throwing. Since key and IV depend only on
 * the password, the same password and text always give the same ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class DESEncryption : IEncryption
{
    private const int Iterations = 1000;

    // The salt for deriving the key and IV from the password.
    private static byte[] salt = { 1, 2, 3, 4, 5, 6, 7, 8 };
    /// <summary>
    /// One provider is shared by every call and every instance; each call builds its own encryptor
    /// or decryptor from it.
    /// </summary>
    private static DESCryptoServiceProvider des = new DESCryptoServiceProvider();

    public string Encrypt(string plainText, string password)
    {
        byte[] keyIV = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 16);
        using (MemoryStream ms = new MemoryStream())
        {
            using (CryptoStream cryptoStream = new CryptoStream(ms,
                des.CreateEncryptor(keyIV[..8], keyIV[8..]), CryptoStreamMode.Write))
            {
                byte[] input = Encoding.UTF8.GetBytes(plainText);
                cryptoStream.Write(input, 0, input.Length);
                // Flushing writes the final padded block into the memory stream before ToArray
                // reads it; without it the last block would be missing from the result.
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }

    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        try
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            byte[] keyIV = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 16);
            using (MemoryStream ms = new MemoryStream(cipherBytes))
            {
                using (CryptoStream cryptoStream = new CryptoStream(ms,
                    des.CreateDecryptor(keyIV[..8], keyIV[8..]), CryptoStreamMode.Read))
                {
                    using (var reader = new StreamReader(cryptoStream))
                    {
                        // A malformed Base64 string, or a padding error from decrypting with the
                        // wrong key, throws and is handled below.
                        plainText = reader.ReadToEnd();
                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any exception is only written to the console, and the caller gets false with an
            // empty string.
            Console.WriteLine(e);
            plainText = string.Empty;
            return false;
        }
    }
}
