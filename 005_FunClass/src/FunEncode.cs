/*
 * Encrypts and decrypts strings with DES in its default CBC mode, using a fixed key and IV built
 * from UTF-8 text. EnCdoe turns UTF-8 text into an uppercase hex string of the ciphertext, and
 * desDecrypt reverses it. The key and IV strings must each encode to 8 bytes, as DES requires, or
 * setting them throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace FunClass
{
	public class FunEncode
	{
        public static string EnCdoe(string source)
        {
            var sb = new StringBuilder();
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.UTF8.GetBytes("KEY_HERE");
            byte[] keyIV = Encoding.UTF8.GetBytes("IV__HERE");
            byte[] inputByteArray = Encoding.UTF8.GetBytes(source);
            des.Key = key;
            des.IV = keyIV;
            string str = "";
            using (MemoryStream ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock adds PKCS7 padding, so the output is a multiple of 8 bytes:
                    // a 5-byte input gives 8 bytes, which is 16 hex characters.
                    cs.FlushFinalBlock();
                    foreach (byte b in ms.ToArray())
                    {
                        // X2 writes each byte as two uppercase hex digits, e.g. 10 becomes "0A".
                        sb.AppendFormat("{0:X2}", b);
                    }
                    str = sb.ToString();
                }
            }
            return str;
        }
        public static string desDecrypt(string encrypt)
        {

            // Each pair of hex characters becomes one byte, and an odd trailing character is
            // ignored. Non-hex characters throw here, outside the try block, so the caller gets
            // the exception instead of null.
            byte[] RgbKey = new byte[encrypt.Length / 2];
            for (int i = 0; i < encrypt.Length / 2; i++)
            {
                var value = Convert.ToInt32(encrypt.Substring(i * 2, 2), 16);
                RgbKey[i] = (byte)value;
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.UTF8.GetBytes("KEY_HERE");
            byte[] keyIV = Encoding.UTF8.GetBytes("IV__HERE");

            des.Key = key;
            des.IV = keyIV;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                    
                        cs.Write(RgbKey, 0, RgbKey.Length);
                        cs.FlushFinalBlock();
                        // Ciphertext whose padding doesn't check out, such as truncated input,
                        // throws during FlushFinalBlock, and the catch returns null.
                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch
            {
                return null;
            }
        }
	}
}
