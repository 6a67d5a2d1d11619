using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace ElvoTra.Base
{
    public static class SimpleCrypting
    {
        #region Encrypt_Decrypt

        /// <summary>
        /// Changing either key makes strings encrypted with the old key fail the checksum.
        /// </summary>
        public const ulong ElvoTraKey_RequestInfo = 10007996350114529984ul;
        public const ulong ElvoTraKey_LicenseInfo = 13562992144932716278ul;

        // This method simply encrypts an ASCII string. Only the chars up to 127 can be encrypted.

        public static string EncryptString(ulong aKey, string aInputString)
        {
            int lDataSize;
            int lBlockSize;
            int lBlocks;
            byte[] lData;

            // Check every char.
            foreach (var lCurChar in aInputString)
            {
                if (!IsCharAllowed(lCurChar))
                {
                    throw new ArgumentException("InputString contains an invalid char: " + lCurChar + "\nInput String\n\n" + aInputString);
                }
            }

            // Define the size of the memory block to encrypt.
            lDataSize = aInputString.Length; // Size of the string to encrypt.
            const int lRandomSize = 8; // 8 bytes random value at the beginning.
            const int lStringLngSize = 4; // Size of the string lenght variable.
            const int lCheckSumSize = 4; // Size of the check sum variable.
            // Layout: 8 random bytes, a 4-byte length, the ASCII data, padding, and a 4-byte CRC
            // in the last four bytes. Example: 10 chars need 26 bytes, which rounds up to 4 blocks
            // of 32 bytes.
            int lSumSize1 = lRandomSize + lDataSize + lStringLngSize + lCheckSumSize; // Sum size including check sum.

            // Calculate the number of needed blocks.
            lBlockSize = 8;
            lBlocks = lSumSize1 / lBlockSize;
            if (lSumSize1 % lBlockSize != 0)
            {
                lBlocks++;
            }

            // Recalculate the buffer size.
            lSumSize1 = lBlocks * lBlockSize;

            // The padding between the data and the checksum keeps the random fill.
            lData = new byte[lSumSize1];

            // Fill the block with random data.
            FillArrayWithRandom(lData);

            // Export the Size and length information to the block.

            var lStringLngArray = BitConverter.GetBytes(lDataSize);

            for (int i = 0; i < lStringLngSize; i++)
            {
                lData[lRandomSize + i] = lStringLngArray[i];
            }

            // Get the Ascii-string bytes.
            var lInputStringArray = Encoding.ASCII.GetBytes(aInputString);

            for (int i = 0; i < lDataSize; i++)
            {
                lData[lRandomSize + lStringLngSize + i] = lInputStringArray[i];
            }

            // Calculate the check sum.
            var lCheckSum = BitConverter.GetBytes(CalculateCheckSumWithoutLastInt(lData));
            // The CRC covers the plaintext, everything except its own last four bytes, so
            // DecryptString can detect a wrong key or damaged input.
            for (int i = 0; i < 4; i++)
            {
                lData[lData.Length - 4 + i] = lCheckSum[i];
            }

            // Encrypt the block with the key.
            EncryptArray(aKey, lData);

            // Return the encrypted result as a string.

            return Base32Encoding.ToString(lData);
        }

        public static bool IsCharAllowed(char item)
        {
            // Only chars below 128 are allowed, so ASCII encoding gives exactly one byte per char
            // and the stored length matches the byte count.
            return item < 128;
        }

        public static string ReplaceNotAllowedChars(string aString)
        {
            return new string(aString.ToCharArray().Select(x => (IsCharAllowed(x) ? x : ' ')).ToArray());
        }

        // This method simple decrypts an input string and returns the decrypted string.
        public static string DecryptString(ulong aKey, string base32InputString)
        {
            byte[] lData;
            try
            {
                lData = Base32Encoding.ToBytes(base32InputString);
            }
            catch (ArgumentException e)
            {
                throw new DecryptException("Base32Encoding.ToBytes failed: " + e.Message, e);
            }
            // Encryption always produces whole 8-byte blocks.
            if (lData.Length % 8 != 0)
            {
                throw new DecryptException("Wrong Array Size: " + lData.Length);
            }

            // Decrypt the block with the key.
            DecryptArray(aKey, lData);

            // Get the checksum without the last int.
            var lChechsum = CalculateCheckSumWithoutLastInt(lData);

            // Check if the decrypted data have the right checksum to avoid bad decryption.
            if (BitConverter.ToUInt32(lData, lData.Length - 4) != lChechsum)
            {
                throw new DecryptException("Check Sum Failure !");
            }

            // The offsets 8 and 12 mirror the layout built in EncryptString.
            int lnDataLength = BitConverter.ToInt32(lData, 8);

            // Build the decrypted result string.
            string lResultString = "";

            for (int i = 0; i < lnDataLength; i++)
            {
                lResultString += ((char)lData[12 + i]).ToString();
            }

            // Return the result.
            return lResultString;
        }

        private static void FillArrayWithRandom(byte[] aArray)
        {
            // The random first block changes every following key, so the same input encrypts
            // differently each time.
            using (var lRandom = RandomNumberGenerator.Create())
            {
                lRandom.GetBytes(aArray);
            }
        }

        private static UInt32 CalculateCheckSumWithoutLastInt(byte[] aArray)
        {
            return CRC32.Calculate(aArray, 0, aArray.Length - 4);
        }
        #endregion //Encrypt_Decrypt

        #region BitRolls

        // Roll bits left.
        private static UInt64 RollLeft(UInt64 Value, int RollCount)
        {
            // With RollCount 0 the shift by 64 is masked to 0 in C#, so the value comes back
            // unchanged.
            return (Value << RollCount) | (Value >> (64 - RollCount));
        }

        // Roll bits right.
        private static UInt64 RollRight(UInt64 Value, int RollCount)
        {
            return (Value >> RollCount) | (Value << (64 - RollCount));
        }

        // Encrypt the whole array.
        private static void EncryptArray(UInt64 aKey, byte[] aArray)
        {
            int length = aArray.Length / 8;

            for (int i = 0; i < length; i++)
            {
                int curPos = i * 8;
                UInt64 data = BitConverter.ToUInt64(aArray, curPos);
                // The key is rolled by its own low six bits before each block.
                aKey = RollLeft(aKey, (int)(aKey & 63));
                data = data ^ aKey;

                aArray[curPos + 0] = (byte)(data);
                aArray[curPos + 1] = (byte)(data >> 8);
                aArray[curPos + 2] = (byte)(data >> 16);
                aArray[curPos + 3] = (byte)(data >> 24);
                aArray[curPos + 4] = (byte)(data >> 32);
                aArray[curPos + 5] = (byte)(data >> 40);
                aArray[curPos + 6] = (byte)(data >> 48);
                aArray[curPos + 7] = (byte)(data >> 56);

                // Chaining uses the ciphertext block. DecryptArray chains on the same value, the
                // input it read, so both sides stay in step.
                aKey = data;
            }
        }

        // Decrypt the whole array.
        private static void DecryptArray(UInt64 aKey, byte[] aArray)
        {
            int length = aArray.Length / 8;

            for (int i = 0; i < length; i++)
            {
                int curPos = i * 8;
                UInt64 data = BitConverter.ToUInt64(aArray, curPos);
                aKey = RollLeft(aKey, (int)(aKey & 63));
                UInt64 temp = data ^ aKey;

                aArray[curPos + 0] = (byte)(temp);
                aArray[curPos + 1] = (byte)(temp >> 8);
                aArray[curPos + 2] = (byte)(temp >> 16);
                aArray[curPos + 3] = (byte)(temp >> 24);
                aArray[curPos + 4] = (byte)(temp >> 32);
                aArray[curPos + 5] = (byte)(temp >> 40);
                aArray[curPos + 6] = (byte)(temp >> 48);
                aArray[curPos + 7] = (byte)(temp >> 56);

                // data is the ciphertext read before XOR, matching the key chain in EncryptArray.
                aKey = data;
            }
        }
        #endregion //BitRolls

        [Serializable]
        public class DecryptException : Exception
        {
            public DecryptException()
            {
            }

            public DecryptException(string message) : base(message)
            {
            }

            public DecryptException(string message, Exception innerException) : base(message, innerException)
            {
            }

            protected DecryptException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }
    }
}
