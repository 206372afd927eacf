using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts values the site sends to the CRM (its database login when it registers there) with
/// AES-256-CBC: the key is derived from the pass phrase and a random salt (PBKDF2), the IV is
/// random, and the result is base64 of salt + IV + cipher text. This side only encrypts.
/// </summary>
public static class CryptoEngineForLicense
{
    private const string passPhrase = "WebOrder.CRM";

    public static string Encrypt(string plainText)
    {
        byte[] data = Encoding.UTF8.GetBytes(plainText ?? "");
        byte[] salt = new byte[16];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            rng.GetBytes(salt);
        using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(passPhrase, salt, 10000))
        using (Aes aes = Aes.Create())
        {
            aes.Key = kdf.GetBytes(32);
            aes.GenerateIV();
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                byte[] result = new byte[salt.Length + aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(salt, 0, result, 0, salt.Length);
                Buffer.BlockCopy(aes.IV, 0, result, salt.Length, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, salt.Length + aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
