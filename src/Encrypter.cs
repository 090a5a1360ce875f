/*
 * Static helpers for protecting requests. The Rijndael pair encrypts a string to bytes and
 * decrypts bytes back to a string, using a key and IV the caller supplies. EncryptRSA encrypts
 * bytes under the public key held in the two byte-array fields. CalculateMD5Hash appends a fixed
 * key to its input and returns the lowercase hex digest. The methods share no mutable state and
 * can be called in any order.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

public static class Encrypter
{
    /// <summary>
    /// Appended to every input in CalculateMD5Hash, so the digest depends on both the text and this
    /// value.
    /// </summary>
    private const string RequestMD5Key = "REQUEST_SIGNING_KEY_PLACEHOLDER";

    /// <summary>
    /// The exponent and modulus are big-endian, as RSAParameters expects, and are imported together
    /// as the public key in EncryptRSA.
    /// </summary>
    private static byte[] RSARequestExponent = { 0x01, 0x00, 0x01 };
    // RSA public key modulus placeholder
    private static byte[] RSARequestModulus = { 0x00 };

    public static byte[] EnctrypRijndael(String input, byte[] key, byte[] IV, int keySize = 256, int blockSize = 256)
    {
        byte[] encrypted;

        using (Rijndael rijAlg = Rijndael.Create())
        {
            // Sizes go first, because changing KeySize after Key would replace the assigned key;
            // the IV must be blockSize/8 bytes, which is 32 with the defaults.
            rijAlg.KeySize = keySize;
            rijAlg.BlockSize = blockSize;
            rijAlg.Key = key;
            rijAlg.IV = IV;

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

            // Create the streams used for encryption.
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(input);
                    }
                    // Read only after the writer is disposed, which closes the CryptoStream and
                    // writes the final padded block; reading earlier would miss that block.
                    encrypted = msEncrypt.ToArray();
                }
            }
        }

        // Return the encrypted bytes from the memory stream.
        return encrypted;
    }

    public static string DecryptRijndael(byte[] cipherText, byte[] Key, byte[] IV, int keySize = 256, int blockSize = 256)
    {
        using (Rijndael rijAlg = Rijndael.Create())
        {
            rijAlg.KeySize = keySize;
            rijAlg.BlockSize = blockSize;
            rijAlg.Key = Key;
            rijAlg.IV = IV;

            ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(cipherText))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // A wrong key, IV or size usually surfaces here as a padding
                        // CryptographicException while the stream is read.
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
        }
    }

    public static byte[] EncryptRSA(byte[] input)
    {
        RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
        RSAParameters rsaParameters = new RSAParameters();
        rsaParameters.Modulus = RSARequestModulus;
        rsaParameters.Exponent = RSARequestExponent;
        rsaProvider.ImportParameters(rsaParameters);
        // The true flag selects OAEP padding, so the input length is limited by the modulus size.
        byte[] encrypted = rsaProvider.Encrypt(input, true);
        return encrypted;
    }

    public static string CalculateMD5Hash(string input)
    {
        MD5 md5 = MD5.Create();

        // convert input string to byte array and append key
        byte[] data = Encoding.ASCII.GetBytes(input + RequestMD5Key);

        // hash input
        byte[] hash = md5.ComputeHash(data);

        // convert back to ascii
        StringBuilder response = new StringBuilder();

        for (int i = 0; i < hash.Length; ++i)
        {
            // Each byte becomes two lowercase hex digits, so the 16-byte MD5 hash gives a
            // 32-character string.
            response.Append(hash[i].ToString("x2"));
        }

        return response.ToString();
    }

}
