using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SyroTec.HelpViewer
{
    /// <summary>
    /// Both transforms are built once in the constructor from Key and Vector. Changing those arrays
    /// afterwards has no effect on them.
    /// </summary>
    public class SimpleAES
    {
        public static SimpleAES _Instance = new SimpleAES();
        private ICryptoTransform EncryptorTransform;
        private ICryptoTransform DecryptorTransform;
        private UTF8Encoding UTFEncoder;

        private byte[] Key = new byte[32];

        private byte[] Vector = new byte[16];

        /// <summary>
        /// Constructor for SimpleAES.
        /// </summary>
        public SimpleAES()
        {
            //This is our encryption method
            RijndaelManaged rm = new RijndaelManaged();

            //Create an encryptor and a decryptor using our encryption method, key, and vector.
            EncryptorTransform = rm.CreateEncryptor(this.Key, this.Vector);
            DecryptorTransform = rm.CreateDecryptor(this.Key, this.Vector);

            //Used to translate bytes to text and vice versa
            UTFEncoder = new System.Text.UTF8Encoding();
        }

        /// <summary>
        /// Each call returns a fresh random key. Nothing in this class stores or uses it.
        /// </summary>
        public static byte[] GenerateEncryptionKey()
        {
            //Generate a Key.
            RijndaelManaged rm = new RijndaelManaged();
            rm.GenerateKey();
            return rm.Key;
        }

        public static byte[] GenerateEncryptionVector()
        {
            //Generate a Vector
            RijndaelManaged rm = new RijndaelManaged();
            rm.GenerateIV();
            return rm.IV;
        }

        /// <summary>
        /// The plain text is "&lt;location&gt;|&lt;current local time&gt;", so the token differs
        /// from call to call. The time format follows the current culture.
        /// </summary>
        internal string GenerateHelpKey(string location)
        {
            string temp = location + "|" + DateTime.Now.ToString();
            return (this.EncryptToString(temp));
        }

        #region Encrypt

        /// -----------------------------------------------------------------------------
        /// <summary>
        ///   Encrypts a string using the SimpleAES encryption algorithm and returns a string.
        /// </summary>
        /// <param name="TextValue"></param>
        /// <returns>Encrypted TextValue</returns>
        /// -----------------------------------------------------------------------------
        public string EncryptToString(string TextValue)
        {
            // The result holds three decimal digits per encrypted byte.
            return ByteArrToString(Encrypt(TextValue));
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        ///   Encrypts a string using the SimpleAES encryption algorithm and returns an array of bytes.
        /// </summary>
        /// <param name="TextValue"></param>
        /// <returns>Encrypted TextValue</returns>
        /// -----------------------------------------------------------------------------
        public byte[] Encrypt(string TextValue)
        {
            //Translates our text value into a byte array.
            Byte[] bytes = UTFEncoder.GetBytes(TextValue);

            //Used to stream the data in and out of the CryptoStream.
            MemoryStream memoryStream = new MemoryStream();

            /*
             * We will have to write the unencrypted bytes to the stream,
             * then read the encrypted result back from the stream.
             */
            #region Write the encrypted value to the memory stream

            CryptoStream cs = new CryptoStream(memoryStream, EncryptorTransform, CryptoStreamMode.Write);
            // FlushFinalBlock writes the padded last block. With PKCS7 padding the output rounds
            // up to the 16-byte block size, plus one extra block when already aligned: 20 bytes
            // give 32, and 16 give 32.
            cs.Write(bytes, 0, bytes.Length);
            cs.FlushFinalBlock();

            #endregion

            #region Read encrypted value back out of the stream

            // The stream is rewound because writing left its position at the end.
            memoryStream.Position = 0;
            byte[] encrypted = new byte[memoryStream.Length];
            memoryStream.Read(encrypted, 0, encrypted.Length);

            #endregion

            //Clean up.
            cs.Close();
            memoryStream.Close();
            memoryStream.Dispose();

            return encrypted;
        }

        #endregion

        #region Decrypt

        /// -----------------------------------------------------------------------------
        /// <summary>
        ///   Decrypts a string using the SimpleAES encryption algorithm and returns a string.
        /// </summary>
        /// <param name="EncryptedString"></param>
        /// <returns>Decrypted EncryptedString</returns>
        /// -----------------------------------------------------------------------------
        public string DecryptString(string EncryptedString)
        {
            return Decrypt(StrToByteArray(EncryptedString));
           
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        ///   Decrypts an array of bytes using the SimpleAES encryption algorithm and returns a string.
        /// </summary>
        /// <param name="EncryptedValue"></param>
        /// <returns>Decrypted EncryptedValue</returns>
        /// -----------------------------------------------------------------------------
        public string Decrypt(byte[] EncryptedValue)
        {
            #region Write the encrypted value to the decryption stream

            MemoryStream encryptedStream = new MemoryStream();
            CryptoStream decryptStream = new CryptoStream(encryptedStream, DecryptorTransform, CryptoStreamMode.Write);
            decryptStream.Write(EncryptedValue, 0, EncryptedValue.Length);
            // Padding is checked and removed here. Input with a wrong length or bad padding throws
            // CryptographicException.
            decryptStream.FlushFinalBlock();

            #endregion

            #region Read the decrypted value from the stream.

            encryptedStream.Position = 0;

            byte[] decryptedBytes = new byte[encryptedStream.Length];
            encryptedStream.Read(decryptedBytes, 0, decryptedBytes.Length);
            encryptedStream.Close();
            encryptedStream.Dispose();

            #endregion

            return UTFEncoder.GetString(decryptedBytes);
        }

        #endregion

        #region Utils

        //convertes a string in a byte array
        public Byte[] StrToByteArray(string str)
        {
            // This is the inverse of ByteArrToString: "007255" gives {7, 255}. An empty string
            // throws here, a group above 255 makes byte.Parse throw, and a length that is not a
            // multiple of 3 makes Substring throw on the last group.
            if (str.Length == 0)
                throw new Exception("Invalid string value in StrToByteArray");
            byte val;
            byte[] byteArr = new byte[str.Length / 3];
            int i = 0;
            int j = 0;
            do
            {
                val = byte.Parse(str.Substring(i, 3));
                byteArr[j++] = val;
                i += 3;
            }
            while (i < str.Length);
            return byteArr;
        }

    

        /// <summary>
        /// Each byte becomes three zero-padded digits, so {7, 42, 255} gives "007042255". An empty
        /// array gives "".
        /// </summary>
        public string ByteArrToString(byte[] byteArr)
        {
            byte val;
            string tempStr = "";
            for (int i = 0; i <= byteArr.GetUpperBound(0); i++)
            {
                val = byteArr[i];
                if (val < (byte)10)
                    tempStr += "00" + val.ToString();
                else if (val < (byte)100)
                    tempStr += "0" + val.ToString();
                else
                    tempStr += val.ToString();
            }
            return tempStr;
        }

        #endregion
    }
}
