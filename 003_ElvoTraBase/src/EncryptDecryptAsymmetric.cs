/*
 * RSA helpers built on .NET XML key strings. EncryptString takes a public key and returns Base64,
 * DecryptString reverses it with the matching private key, and CreatePrivatePublicKey writes a
 * fresh 2048-bit pair to two files. Both directions use PKCS#1 v1.5 padding, which limits the
 * plaintext to the key size in bytes minus 11. For a 2048-bit key that is 245 UTF-8 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace ElvoTra.Base
{
    public class EncryptDecryptAsymmetric
    {
        public const string ElvoTraPublicTestKey = "<RSAKeyValue><Modulus>saM4siMQUqhIdFvxZYaacc6hqw8gVI7Ba31oxnpQAs12R/S5ssJ5iZbVgVjJ7Qm/INNPf8XV40ImPS5uXQqNR0g5vTjqxfrDo7HXQHhtbj4k8VQjq0PPZafKw+Nq4EdjIPlgg1rvqDzkn1KAv/VmQZaBgtBkF+pRYYDRbIS4SdU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string ElvoTraPrivateTestKey = "<RSAKeyValue>PRIVATE_TEST_KEY_PLACEHOLDER</RSAKeyValue>";

        public static string EncryptString(string aString, string aPublicKey)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(aString);
            byte[] encryptedBytes;
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
            {
                RSA.FromXmlString(aPublicKey);
                // Passing false selects PKCS#1 v1.5 rather than OAEP; DecryptString must make the
                // same choice or decryption fails.
                encryptedBytes = RSA.Encrypt(bytes, false);
            }

            return Convert.ToBase64String(encryptedBytes);
        }
        public static string DecryptString(string aEncryptedString, string aPrivateKey)
        {
            byte[] encryptedBytes = Convert.FromBase64String(aEncryptedString);
            byte[] originalBytes;
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
            {
                RSA.FromXmlString(aPrivateKey);
                originalBytes = RSA.Decrypt(encryptedBytes, false);
            }
            return System.Text.Encoding.UTF8.GetString(originalBytes);
        }

        public static void CreatePrivatePublicKey(string aPublicKeyFileName, string aPrivateKeyFileName)
        {
            var rsaProvider = new RSACryptoServiceProvider(2048);
            var publicKeyText = rsaProvider.ToXmlString(false);
            // The private XML also contains the public parameters, so the private file alone can
            // serve both directions.
            var privateKeyText = rsaProvider.ToXmlString(true);

            // Both files are created or overwritten.
            File.WriteAllText(aPublicKeyFileName, publicKeyText);
            File.WriteAllText(aPrivateKeyFileName, privateKeyText);
        }

    }
}
