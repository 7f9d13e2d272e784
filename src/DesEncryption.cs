using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class DESEncryption : IEncryption
{
    private const int Iterations = 1000;

    private static byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
    private static byte[] iv = { 8, 7, 6, 5, 4, 3, 2, 1 };
    private static DESCryptoServiceProvider des = new DESCryptoServiceProvider();

    public string Encrypt(string plainText, string password)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            using (CryptoStream cryptoStream = new CryptoStream(ms,
                des.CreateEncryptor(key, iv), CryptoStreamMode.Write))
            {
                byte[] input = Encoding.UTF8.GetBytes(plainText);
                cryptoStream.Write(input, 0, input.Length);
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
            using (MemoryStream ms = new MemoryStream(cipherBytes))
            {
                using (CryptoStream cryptoStream = new CryptoStream(ms,
                    des.CreateDecryptor(key, iv), CryptoStreamMode.Read))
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
            Console.WriteLine(e);
            plainText = string.Empty;
            return false;
        }
    }
}
