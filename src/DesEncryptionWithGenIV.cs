/*
 * Encrypts strings with DES using the static key field and a new random IV for every call. The
 * 8-byte IV is written unencrypted in front of the ciphertext, so one Base64 string carries both.
 * TryDecrypt takes the first 8 bytes back as the IV and decrypts the rest. Encrypting the same
 * text twice gives different output because the IV differs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class DESEncryptionWithGenIV : IEncryption
{
    private const int Iterations = 1000;
    private static byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };

    public string Encrypt(string plainText, string password)
    {
        if (plainText == null)
            throw new ArgumentNullException("plainText");
        if (string.IsNullOrEmpty(password))
            throw new ArgumentNullException("password");

        // Each call creates its own provider, so the IV generated next belongs to this call alone.
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();

        des.GenerateIV();

        using (MemoryStream ms = new MemoryStream())
        {
            using (CryptoStream cryptoStream = new CryptoStream(ms,
                des.CreateEncryptor(key, des.IV), CryptoStreamMode.Write))
            {
                // The IV is written straight to the memory stream before any data passes through
                // the CryptoStream, so it lands unencrypted as the first 8 bytes of the output.
                ms.Write(des.IV, 0, des.IV.Length);
                byte[] input = Encoding.UTF8.GetBytes(plainText);
                cryptoStream.Write(input, 0, input.Length);
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }

    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        // Null or empty input returns false with an empty string without reaching the try block.
        if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(password))
        {
            plainText = string.Empty;
            return false;
        }

        try
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (MemoryStream ms = new MemoryStream(cipherBytes))
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] ivBytes = new byte[8];
                // After reading the 8-byte prefix, the stream position sits at the start of the
                // ciphertext, which is where the CryptoStream begins reading.
                ms.Read(ivBytes, 0, ivBytes.Length);
                using (CryptoStream cryptoStream = new CryptoStream(ms,
                    des.CreateDecryptor(key, ivBytes), CryptoStreamMode.Read))
                {
                    using (var reader = new StreamReader(cryptoStream))
                    {
                        plainText = reader.ReadToEnd();

                        return true;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Bad Base64, a padding error or any other exception is printed, and false is returned
            // with an empty string.
            Console.WriteLine(e);
            plainText = string.Empty;
            return false;
        }
    }
}
