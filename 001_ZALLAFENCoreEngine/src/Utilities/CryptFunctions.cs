/*
 * Static helpers for password-based string encryption and for hex text conversions. Plain text is
 * taken as UTF-16 bytes and encrypted with Rijndael under a 32-byte key and a 16-byte IV, taken in
 * that order from PasswordDeriveBytes. The cipher bytes travel as Base64. EncryptString and
 * DecryptString must derive key and IV identically, and the hex helpers stand apart from both.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace ZALLAFEN.Core.Engine.Utilities
{
    public class CryptFunctions
    {
        public static string EncryptString(string InputText, string Password)
        {
            try
            {
                RijndaelManaged RijndaelCipher = new RijndaelManaged();

                byte[] PlainText = System.Text.Encoding.Unicode.GetBytes(InputText);
                // The salt is the ASCII digits of the password's length, so it changes only with
                // the length: a 6-character password gives the one-byte salt "6". A null password
                // throws here, and the catch below rethrows it.
                byte[] Salt = Encoding.ASCII.GetBytes(Password.Length.ToString());


                PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);

                // Each GetBytes call continues the same derived stream, so the key is the first 32
                // bytes and the IV the next 16. DecryptString must ask for them in the same order
                // and sizes.
                ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));

                MemoryStream memoryStream = new MemoryStream();

                CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write);

                cryptoStream.Write(PlainText, 0, PlainText.Length);

                cryptoStream.FlushFinalBlock();

                byte[] CipherBytes = memoryStream.ToArray();

                memoryStream.Close();
                cryptoStream.Close();

                string EncryptedData = Convert.ToBase64String(CipherBytes);

                return EncryptedData;

            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message,
                // so callers cannot catch it by its original type.
                throw new Exception(e.Message);
            }
        }


        ///     
        /// Decrypts a given (encrypted) string and returns the result    
        ///     
        /// <param name="InputText">The (encrypted) string to decrypt</param>    
        /// <param name="Password">The password</param>    
        /// Returns a decrypted string    
        ///     

        public static string DecryptString(string InputText, string Password)
        {
            try
            {
                RijndaelManaged RijndaelCipher = new RijndaelManaged();

                byte[] EncryptedData = Convert.FromBase64String(InputText);
                byte[] Salt = Encoding.ASCII.GetBytes(Password.Length.ToString());

                PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);

                ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));

                MemoryStream memoryStream = new MemoryStream(EncryptedData);

                CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);

                // Padding only adds bytes, so the cipher text is never shorter than its plain text
                // and this buffer always has room.
                byte[] PlainText = new byte[EncryptedData.Length];

                // A read may return less than the whole text: read on until the stream ends
                int DecryptedCount = 0;
                int ReadCount;
                while ((ReadCount = cryptoStream.Read(PlainText, DecryptedCount, PlainText.Length - DecryptedCount)) > 0)
                {
                    DecryptedCount += ReadCount;
                }

                memoryStream.Close();
                cryptoStream.Close();

                // Only the bytes actually read are decoded; the unused tail of the buffer is
                // ignored.
                string DecryptedData = Encoding.Unicode.GetString(PlainText, 0, DecryptedCount);

                return DecryptedData;

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }


        /// <summary>
        /// Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and an empty
        /// array gives an empty string.
        /// </summary>
        public static string HexToString(byte[] bytes)
        {

            int i;
            string hexString = "";

            for (i = 0; i < bytes.Length; i++)
            {

                hexString += bytes[i].ToString("X2");

            }

            return hexString;

        }
        /// <summary>
        /// Convert hex string to byte array
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] HexString2Bytes(string hexString)
        {
            //check for null
            if (hexString == null)
                return null;

            //get length
            int len = hexString.Length;

            // Odd-length input returns null rather than throwing. An empty string gives an empty
            // array, and a non-hex pair such as "G1" makes int.Parse throw.
            if (len % 2 == 1)
                return null;

            int len_half = len / 2;

            //create a byte array
            byte[] bs = new byte[len_half];

            //convert the hexstring to bytes
            for (int i = 0; i != len_half; i++)
            {
                bs[i] = (byte)int.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);

            }

            //return the byte array
            return bs;

        }

        public static string AsciiToHex(string asciiString)
        {
            string hex = string.Empty;
            foreach (char c in asciiString)
            {
                // Each char becomes at least two lowercase hex digits, so "AB" gives "4142". A
                // char above 255 gives more than two digits.
                hex += String.Format("{0:x2}", (uint)c);
            }
            return hex;
        }

        public static string HexToAscii(string hexString)
        {
            string ascii = string.Empty;

            // Consumes two digits per pass. For "414200", "41" leaves "4200", which is kept; "42"
            // leaves "00", which is all zeros, so the loop stops with "AB". An empty remainder
            // also matches and ends the loop. An odd count ending in a nonzero digit makes
            // Substring throw.
            while (hexString.Length > 0)
            {
                ascii += System.Convert.ToChar(System.Convert.ToUInt32(hexString.Substring(0, 2), 16)).ToString();
                hexString = hexString.Substring(2, hexString.Length - 2);

                if (hexString.Equals(new string('0', hexString.Length)))
                    break;
            }

            return ascii;
        }

    }
}
