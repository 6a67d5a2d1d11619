/*
 * Password-based AES encryption of strings, files and streams, with the stream methods as the
 * core. EncryptStream writes a fresh 32-byte random salt and then the ciphertext. DecryptStream
 * reads those 32 bytes back before decrypting the rest, so this salt prefix is the format both
 * sides depend on. createAES derives the key and the IV from password and salt, so the same
 * password with another salt gives a different key. The string wrappers add UTF-8 and Base64, the
 * file wrappers open file streams, and copying checks a cancellation token once per buffer.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Threading;

namespace ElvoTra.Base
{
    public class EncryptDecryptSymmetric
    {
        const int saltSize = 32;

        public static string EncryptString(string aInputString, string aPassword)
        {
            MemoryStream inputStream = new MemoryStream(Encoding.UTF8.GetBytes(aInputString));
            MemoryStream encryptedOutputStream = new MemoryStream();
            EncryptStream(inputStream, encryptedOutputStream, aPassword, CancellationToken.None);
            return Convert.ToBase64String(encryptedOutputStream.ToArray());
        }

        public static string DecryptString(string aInputString, string aPassword)
        {
            MemoryStream encryptedInputStream = new MemoryStream(Convert.FromBase64String(aInputString));
            MemoryStream decryptedOutputStream = new MemoryStream();
            DecryptStream(encryptedInputStream, decryptedOutputStream, aPassword, CancellationToken.None);
            var outputBytes = decryptedOutputStream.ToArray();
            return Encoding.UTF8.GetString(outputBytes);
        }

        /// <summary>
        /// Reads aInputFile, which must exist, and writes the encrypted result to aOutputFile,
        /// which is created or overwritten.
        /// </summary>
        public static void EncryptFile(string aInputFile, string aOutputFile, string aPassword, CancellationToken ct)
        {
            using (var inputStream = new FileStream(aOutputFile, FileMode.Create))
            using (var encryptedOutputStream = new FileStream(aInputFile, FileMode.Open))
            {
                EncryptStream(encryptedOutputStream, inputStream, aPassword, ct);
            }
        }

        public static void DecryptFile(string aInputFile, string aOutputFile, string aPassword, CancellationToken ct)
        {
            using (var encryptedInputStream = new FileStream(aInputFile, FileMode.Open))
            using (var decryptedOutputFile = new FileStream(aOutputFile, FileMode.Create))
            {
                DecryptStream(encryptedInputStream, decryptedOutputFile, aPassword, ct);
            }
        }

        public static void EncryptStream(Stream aInputStream, Stream aOutputStreamEncrypted, string aPassword, CancellationToken ct)
        {
            var salt = generateRandomSalt(saltSize);

            var transform = createAES(aPassword, salt).CreateEncryptor();

            // The salt must be written before the CryptoStream starts writing, because the decrypt
            // side treats exactly the first 32 bytes as salt.
            aOutputStreamEncrypted.Write(salt, 0, salt.Length);

            // Disposing the CryptoStream writes the final padded block and also disposes the
            // underlying stream. EncryptString still works because MemoryStream.ToArray is allowed
            // after disposal.
            using (var cryptoStream = new CryptoStream(aOutputStreamEncrypted, transform, CryptoStreamMode.Write))
            {
                copyStreamBuffered(aInputStream, cryptoStream, ct);
            }
        }

        public static void DecryptStream(Stream aInputStreamEncrypted, Stream aOutputStream, string aPassword, CancellationToken ct)
        {

            byte[] salt = new byte[saltSize];
            // After this read the stream is positioned at the start of the ciphertext, which the
            // CryptoStream then consumes.
            aInputStreamEncrypted.Read(salt, 0, salt.Length);

            var transform = createAES(aPassword, salt).CreateDecryptor();

            using (var cryptoStream = new CryptoStream(aInputStreamEncrypted, transform, CryptoStreamMode.Read))
            {
                copyStreamBuffered(cryptoStream, aOutputStream, ct);
            }
        }


        private static Aes createAES(string aPassword, byte[] aSalt)
        {
            // PBKDF2 with 50000 iterations; the same password and salt always reproduce the same
            // byte sequence.
            var key = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(aPassword), aSalt, 50000);

            Aes aes = Aes.Create();

            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CFB;
            // The key takes the first 32 derived bytes and the IV the next 16. The order of these
            // two calls fixes which bytes are which, so swapping them would make existing data
            // undecryptable.
            aes.Key = key.GetBytes(aes.KeySize / 8);
            aes.IV = key.GetBytes(aes.BlockSize / 8);

            return aes;
        }

        /// <summary>
        /// Copies until Read returns 0, using a 1 MiB buffer by default. Cancellation is checked
        /// before each read and throws OperationCanceledException, leaving whatever output was
        /// already written.
        /// </summary>
        private static void copyStreamBuffered(Stream aInputStream, Stream aOutputStream, CancellationToken ct, int aBufferSize = 1024 * 1024)
        {
            byte[] buffer = new byte[aBufferSize];
            while (true)
            {
                ct.ThrowIfCancellationRequested();
                var numBytesRead = aInputStream.Read(buffer, 0, buffer.Length);
                if (numBytesRead == 0)
                    break;
                aOutputStream.Write(buffer, 0, numBytesRead);
            }
        }

        private static byte[] generateRandomSalt(int aSaltSize)
        {
            byte[] ba = new byte[aSaltSize];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // Each GetBytes call overwrites the whole array, so the returned salt is the last
                // fill.
                for (int i = 0; i < 10; i++)
                {
                    rng.GetBytes(ba);
                }
                return ba;
            }
        }
    }
}
