/*
 * Encrypts strings reversibly with a key derived from text, and also offers a fixed-digit XOR
 * scheme and an MD5 hex digest. The static Add_Pass and Dec_Pass build a new instance on each call
 * from a password (or DefaultKey). They run EncryptString or DecryptString and rewrite the Base64
 * text so it contains no '+', '/' or '='. EncryptString and DecryptString both turn the instance's
 * key text into key and IV bytes by cutting or space-padding it to the sizes the algorithm
 * reports, so using the same text on both sides is enough to round-trip. My_JiaMi, My_JieMi and
 * MD5_Encrypt use neither field.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;

namespace BrideRia
{
    public sealed class SymmetryCrypt
    {
        /// <summary>
        /// Key and IV are reassigned on every EncryptString and DecryptString call, so output
        /// depends only on the Key text and not on earlier calls.
        /// </summary>
        private SymmetricAlgorithm mobjCryptoService;
        /// <summary>
        /// Both the key bytes and the IV bytes are cut from this one text; only its first N
        /// characters matter, where N is the algorithm's key or IV size.
        /// </summary>
        private string Key;

        public enum SymmetryProvEnum : int { DES, RC2, Rijndael };

        /// <summary>
        /// Read when the class is first used, with the literal as the fallback when the app setting
        /// is absent; the one-argument Add_Pass and Dec_Pass use it.
        /// </summary>
        public static string DefaultKey = ConfigurationManager.AppSettings["SymmetryCrypt.DefaultKey"] ?? "CHANGE_ME_DEFAULT_KEY";
        /// <summary>
        /// 用npgmis的密钥串加密
        /// </summary>
        /// <param name="strNoMM"></param>
        /// <returns></returns>
        public static string Add_Pass(string strNoMM)
        {
            return Add_Pass(strNoMM, DefaultKey);
        }
        /// <summary>
        /// 用npgmis的密钥串解密
        /// </summary>
        /// <param name="strMM"></param>
        /// <returns></returns>

        public static string Dec_Pass(string strMM)
        {
            return Dec_Pass(strMM, DefaultKey);
        }
        /// <summary>
        /// 密码加密
        /// </summary>
        /// <param name="strNoMM">未加密的字符串</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static string Add_Pass(string strNoMM, string password)
        {
            SymmetryCrypt cpt = new SymmetryCrypt(password);
            string text = cpt.EncryptString(strNoMM);
            //适应URL长传
            text = text.Replace("+", "_J");
            text = text.Replace("/", "_P");
            text = text.Replace("=", "_D");
            // Base64 never contains '_', so the two-character codes can be undone without
            // ambiguity; Dec_Pass drops the leading 'A' without checking it.
            return "A" + text;
        }
        /// <summary>
        /// 密码解密
        /// </summary>
        /// <param name="strMM"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string Dec_Pass(string strMM, string password)
        {
            String text = strMM;
            // Removes the marker added by Add_Pass; an empty input makes Substring throw rather
            // than return empty.
            text = text.Substring(1);
            text = text.Replace("_J", "+");
            text = text.Replace("_P", "/");
            text = text.Replace("_D", "=");
            SymmetryCrypt cpt = new SymmetryCrypt(password);
            // Returns an empty string on any decode or decrypt failure, as DecryptString does.
            return cpt.DecryptString(text);

        }
        //缺省构造函数
        public SymmetryCrypt()
        {
            mobjCryptoService = new RijndaelManaged();
            Key = "CHANGE_ME_SECRET_KEY";
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="strKey"></param>
        public SymmetryCrypt(string strKey)
        {
            mobjCryptoService = new RijndaelManaged();
            // With RijndaelManaged's default 256-bit key, GetSecretKey keeps only the first 32
            // characters of this combined text, so a password of 32 or more characters pushes the
            // suffix out entirely.
            Key = strKey + "CHANGE_ME_SECRET_KEY";
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="NetSelected"></param>
        public SymmetryCrypt(SymmetryProvEnum NetSelected)
        {
            //选择加密算法
            switch (NetSelected)
            {
                //DES
                case SymmetryProvEnum.DES:
                    // The provider chosen sets the sizes: DES has an 8-byte key and an 8-byte IV,
                    // so only the first 8 characters of Key feed each.
                    mobjCryptoService = new DESCryptoServiceProvider();
                    break;//RC2
                case SymmetryProvEnum.RC2:
                    mobjCryptoService = new RC2CryptoServiceProvider();
                    break;//RijndaelManaged
                case SymmetryProvEnum.Rijndael:
                    mobjCryptoService = new RijndaelManaged();
                    break;//缺省为RijndaelManaged
                default:
                    mobjCryptoService = new RijndaelManaged();
                    break;
            }
            Key = "CHANGE_ME_SECRET_KEY";
        }

        /// <summary>
        /// 获取密钥
        /// </summary>
        /// <param name="strKey"></param>
        private byte[] GetSecretKey(string strKey)
        {
            // GenerateKey is called only so that Key reports the algorithm's current key length;
            // the random bytes are thrown away.
            mobjCryptoService.GenerateKey();
            byte[] bytTemp = mobjCryptoService.Key;
            int KeyLength = bytTemp.Length;
            // Example: with a 32-byte key, a 40-character string is cut to its first 32
            // characters, and a 10-character string gets 22 trailing spaces.
            if (strKey.Length > KeyLength)
                strKey = strKey.Substring(0, KeyLength);
            else if (strKey.Length < KeyLength)
                strKey = strKey.PadRight(KeyLength, ' ');
            // ASCII gives one byte per char, so the array length equals KeyLength; non-ASCII
            // characters all become '?' bytes.
            return ASCIIEncoding.ASCII.GetBytes(strKey);
        }
        /// <summary>
        /// 获取初始向量IV
        /// </summary>
        /// <param name="strIV"></param>
        private byte[] GetInitIV(string strIV)
        {
            // Same sizing as GetSecretKey, but against the IV length, which is 16 bytes for
            // default Rijndael; callers pass the same Key text, so the IV is its first 16
            // characters or the padded form.
            mobjCryptoService.GenerateIV();
            byte[] bytTemp = mobjCryptoService.IV;
            int IVLength = bytTemp.Length;
            if (strIV.Length > IVLength)
                strIV = strIV.Substring(0, IVLength);
            else if (strIV.Length < IVLength)
                strIV = strIV.PadRight(IVLength, ' ');
            return ASCIIEncoding.ASCII.GetBytes(strIV);
        }

        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="encryptString"></param>
        public string EncryptString(string encryptString)
        {
            // UTF-8 here matches the StreamReader in DecryptString, which defaults to UTF-8, so
            // non-ASCII text round-trips.
            byte[] bytIn = ASCIIEncoding.UTF8.GetBytes(encryptString);
            MemoryStream ms = new MemoryStream();
            mobjCryptoService.Key = GetSecretKey(Key);
            mobjCryptoService.IV = GetInitIV(Key);
            ICryptoTransform encrypto = mobjCryptoService.CreateEncryptor();

            CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);
            cs.Write(bytIn, 0, bytIn.Length);
            // Writes the padded last block; without it the output would lack the final block and
            // could not be decrypted.
            cs.FlushFinalBlock();
            ms.Close();

            // MemoryStream.ToArray still returns the buffered bytes after Close.
            byte[] bytOut = ms.ToArray();
            ms.Flush();
            return Convert.ToBase64String(bytOut);
        }

        ///<summary>
        /// 解密方法
        ///</summary>
        /// <param name="decryptString"></param>
        public string DecryptString(string decryptString)
        {
            try
            {
                // Invalid Base64, a wrong key or corrupted data all end up in the catch below.
                byte[] bytIn = Convert.FromBase64String(decryptString);
                MemoryStream ms = new MemoryStream(bytIn, 0, bytIn.Length);
                mobjCryptoService.Key = GetSecretKey(Key);
                mobjCryptoService.IV = GetInitIV(Key);
                ICryptoTransform decrypto = mobjCryptoService.CreateDecryptor();
                CryptoStream cs = new CryptoStream(ms, decrypto, CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cs);
                return sr.ReadToEnd();
            }
            catch
            {
                // This result looks the same as decrypting an encrypted empty string.
                return "";
            }
        }
        /// <summary>
        /// 30日加密方案
        /// </summary>
        /// <param name="oldCode"></param>
        /// <returns></returns>
        public string My_JiaMi(string oldCode)
        {
            string newCode = "";
            string sMM = "01234567890123456789012345678901234567890123456789012345678901";
            char c = '0';
            int i = 0;
            // Each character is shifted up by 3, XORed with the two-digit number formed by sMM[y]
            // and sMM[y + 1], and written as upper-case hex. Example: 'A' (65) becomes 68; at y =
            // 0 the digits '0','1' give 1, and 68 ^ 1 = 69, written "45". sMM has 62 characters,
            // so input longer than 61 characters throws at sMM[y + 1].
            for (int y = 0; y < oldCode.Length; y++)
            {
                c = (char)(oldCode[y] + 3);
                char u = (char)(((int)sMM[y] - 48) * 10 + ((int)sMM[y + 1] - 48));
                i = c ^ u;
                string ws = i.ToString("X");
                // Pads single-digit values so that My_JieMi can read fixed two-character pairs.
                if (ws.Length < 2)
                    ws = "0" + ws;
                newCode += ws;
            }
            return newCode;
        }
        /// <summary>
        ///  30日解密方案
        /// </summary>
        /// <param name="oldCode"></param>
        /// <returns></returns>
        public string My_JieMi(string oldCode)
        {
            string newCode = "";
            string sMM = "01234567890123456789012345678901234567890123456789012345678901";
            char c = '0';
            int i = 0;
            // Reads two hex digits per character, and an odd trailing digit is ignored. It undoes
            // My_JiaMi with the same digit pair: "45" is 69, 69 ^ 1 = 68, and 68 minus 3 gives
            // 'A'.
            for (int y = 0; y < oldCode.Length / 2; y++)
            {
                // A pair that is not hex makes int.Parse throw a FormatException, which nothing
                // here catches.
                i = int.Parse(oldCode.Substring(y * 2, 2), System.Globalization.NumberStyles.HexNumber);
                char u = (char)(((int)sMM[y] - 48) * 10 + ((int)sMM[y + 1] - 48));
                i = (i ^ u) - 3;
                c = (char)i;
                newCode += Convert.ToString(c);
            }
            return newCode;
        }

        /// <summary>
        /// MD5加密字符串
        /// </summary>
        /// <param name="password">需要加密的字符串</param>
        /// <returns>密文</returns>
        public static string MD5_Encrypt(string password)
        {
            String epass;

            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();

            byte[] pwd;
            pwd = UTF8Encoding.UTF8.GetBytes(password);

            byte[] hash;
            hash = md5CSP.ComputeHash(pwd);
            md5CSP.Clear();

            epass = "";
            for (int i = 0; i < hash.Length; i++)
            {
                // ToString("X") drops a leading zero, so PadLeft keeps two digits per byte (0x0A
                // gives "0A"); the 16-byte hash always yields 32 upper-case hex characters.
                epass = epass + hash[i].ToString("X").PadLeft(2, '0');
            }
            return epass;
        }
    }
}
