/*
 * Provides stateless static helpers for joining strings, normalizing date text, hashing passwords
 * and converting between text, hex strings and bytes. The methods share no state. The short
 * overloads of getDateString and byteToHexStr only forward to the full versions, passing a "."
 * separator or the whole array length. The date helpers catch every exception and answer with an
 * empty string. The hex and encoding helpers let parse and encoding errors reach the caller,
 * except that UnHex rethrows a bad digit pair as ArgumentException.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace TORNEBEX.BLL
{
    public class Common
    {
        /// <summary>
        /// Joins the items with commas and no trailing separator, so {"a","b"} gives "a,b" and an
        /// empty array gives "". The separator test looks at the builder length, so leading empty
        /// items add no comma: {"","b"} gives "b".
        /// </summary>
        public static string  ArrayToString(string[] arrString)
        {
            StringBuilder str = new StringBuilder();
            foreach (var s in arrString)
            {
                if (str.Length == 0) str.Append(s);
                else str.Append("," + s);
            }
            return str.ToString();
        }

        /// <summary>
        /// 将日期转换为yyyy,yyyy.MM,yyyy.MM.dd
        /// </summary>
        /// <param name="strDate"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static string getDateString(string strDate, int i)
        {
            // Forwards with "." as the separator, so i=6 gives year, dot and two-digit month.
            return getDateString(strDate, i, ".");
        }

        /// <summary>
        /// The precision code i picks the output: 4 gives the year, 6 gives year, separator and
        /// two-digit month, and 8 adds a two-digit day. Any other value leaves s empty and returns
        /// "". For month 3, day 5, i=8 and "/", the result is the year followed by /03/05.
        /// </summary>
        public static string getDateString(string strDate, int i, string strSplit)
        {
            string s = "";
            try
            {
                string m, d;
                // Parsing follows the current culture; text it cannot read throws, and the catch
                // turns that into "".
                DateTime t = Convert.ToDateTime(strDate);
                switch (i)
                {
                    case 4:
                        s = t.Year.ToString();
                        break;
                    case 6:
                        // Pads a single-digit month with a leading zero so it is always two
                        // characters; the day is padded the same way below.
                        if (t.Month.ToString().Length == 1) m = "0" + t.Month.ToString();
                        else m = t.Month.ToString();
                        s = t.Year.ToString() + strSplit + m;
                        break;
                    case 8:
                        if (t.Month.ToString().Length == 1) m = "0" + t.Month.ToString();
                        else m = t.Month.ToString();
                        if (t.Day.ToString().Length == 1) d = "0" + t.Day.ToString();
                        else d = t.Day.ToString();
                        s = t.Year.ToString() + strSplit + m + strSplit + d;
                        break;
                }
                return s;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 将传入字符串尝试转为标准SQL日期，不能则返回空字符
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string FormatSDate(string t)
        {
            // Empty input returns at once. A null string passes this test but throws on IndexOf
            // inside the try, so it also ends as "".
            if (t == "")
                return "";

            try
            {
                // Keeps only the text before the first space, dropping any time part.
                if (t.IndexOf(" ") > -1) t = t.Substring(0, t.IndexOf(" "));

                string y = "";
                string m = "01";
                string d = "01";
                // Turns dot, slash and the Chinese year and month markers into dashes and drops
                // the day marker, so every accepted form splits on '-'.
                string fdate = t.Replace(".", "-").Replace("/", "-");
                fdate = fdate.Replace("年", "-").Replace("月", "-").Replace("日", "");

                string[] ss = fdate.Split('-');

                // When separators are present, the parts are glued back together with single-digit
                // parts padded to two, so "98.7.1" becomes "980701". Input without separators
                // stays a plain digit run.
                if (ss.Length > 1)
                {
                    fdate = "";
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (ss[i].Length == 1)
                            fdate += "0" + ss[i];
                        else
                            fdate += ss[i];
                    }
                }

                // The digit count decides the layout. 3 is YYM and 4 is YYMM. 5 is YYYYM and 6 is
                // YYYYMM when the text starts with 19 or 20; otherwise 6 is YYMMDD. 8 is YYYYMMDD.
                // A missing month or day stays "01". A two-digit year up to this year's last two
                // digits gets the 20 prefix and a higher one gets 19, so the 98 of "980701"
                // becomes 1998 unless the current year ends in 98 or 99.
                switch (fdate.Length)
                {
                    case 3:
                        if (Convert.ToInt32(fdate.Substring(0, 2)) <= DateTime.Today.Year % 100)
                            y = "20" + fdate.Substring(0, 2);
                        else
                            y = "19" + fdate.Substring(0, 2);

                        m = "0" + fdate.Substring(2, 1);
                        break;
                    case 4:
                        if (Convert.ToInt32(fdate.Substring(0, 2)) <= DateTime.Today.Year % 100)
                            y = "20" + fdate.Substring(0, 2);
                        else
                            y = "19" + fdate.Substring(0, 2);

                        m = fdate.Substring(2, 2);
                        break;
                    case 5:
                        if (fdate.Substring(0, 2) == "19" || fdate.Substring(0, 2) == "20")
                        {
                            y = fdate.Substring(0, 4);
                            m = fdate.Substring(4);
                        }
                        break;
                    case 6:
                        if (fdate.Substring(0, 2) == "19" || fdate.Substring(0, 2) == "20")
                        {
                            y = fdate.Substring(0, 4);
                            m = fdate.Substring(4, 2);
                        }
                        else
                        {
                            if (Convert.ToInt32(fdate.Substring(0, 2)) <= DateTime.Today.Year % 100)
                                y = "20" + fdate.Substring(0, 2);
                            else
                                y = "19" + fdate.Substring(0, 2);
                            m = fdate.Substring(2, 2);
                            d = fdate.Substring(4, 2);
                        }
                        break;
                    case 8:
                        y = fdate.Substring(0, 4);
                        m = fdate.Substring(4, 2);
                        d = fdate.Substring(6, 2);
                        break;
                }
                // Lengths outside the cases, and a length of 5 not starting with 19 or 20, leave y
                // empty and mean the text was not recognized.
                if (y == "")
                    return "";
                fdate = y + "-" + m + "-" + d;
                // Parsing the built yyyy-MM-dd string only validates it. A value such as month 13
                // throws and returns "", while a valid value is returned as the built string, not
                // as dt.
                DateTime dt = Convert.ToDateTime(fdate);
                return fdate;
            }
            catch
            {
                return "";
            }
        }

        public static string PasswordFromString(string pwd)
        {
            // Hashes the UTF-8 bytes of the password plus a fixed suffix with SHA-1, then hashes
            // that 20-byte digest again. The result is 40 uppercase hex characters, with the
            // dashes of BitConverter removed.
            SHA1Cng sha1 = new SHA1Cng();
            
            byte[] _Hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pwd + "PASSWORD_SALT_PLACEHOLDER"));
            string strHash = BitConverter.ToString(sha1.ComputeHash(_Hash)).Replace("-", "");
            return strHash;
        }
        /// <summary>
        /// 加密存储
        /// </summary>
        /// <param name="pwd">不含公钥的加密密码</param>
        /// <returns></returns>
        public static string StoragePasswordFromString(string pwd)
        {
            // Returns the MD5 digest of the UTF-8 bytes as 32 uppercase hex characters. Unlike
            // PasswordFromString, no suffix is added and there is only one hashing round.
            MD5Cng md5 = new MD5Cng();
            return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pwd))).Replace("-", "");
        }

        /// <summary>  
        /// 字符串转16进制字节数组  
        /// </summary>  
        /// <param name="hexString"></param>  
        /// <returns></returns>  
        public static byte[] strToHexByte(string hexString)
        {
            // Treats spaces like dashes, so both "0A FF" and the "0A-FF" form made by byteToHexStr
            // parse to {0x0A, 0xFF}. Each token is read in base 16, and a token that is not hex or
            // exceeds FF throws.
            hexString = hexString.Replace(" ", "-");
            string[] strs = hexString.Split('-');
            byte[] bytes = new byte[strs.Length];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(strs[i], 16);
            return bytes;
        }

        /// <summary>  
        /// 字节数组转16进制字符串  
        /// </summary>  
        /// <param name="bytes"></param>  
        /// <returns></returns>  
        public static string byteToHexStr(byte[] bytes)
        {
            return byteToHexStr(bytes, bytes.Length);
        }

        /// <summary>  
        /// 字节数组转16进制字符串  
        /// </summary>  
        /// <param name="bytes"></param>  
        /// <returns></returns>  
        public static string byteToHexStr(byte[] bytes, int iLength)
        {
            // Writes the first iLength bytes as uppercase pairs joined by dashes; for example,
            // {0x0A, 0xFF} gives "0A-FF". An iLength larger than the array throws.
            return BitConverter.ToString(bytes, 0, iLength);
        }


        public static string ToHex(string s, string charset, bool fenge)
        {
            // An odd character count gets a trailing space before encoding, so "a" is encoded as
            // "a ". The padding counts characters, not bytes.
            if ((s.Length % 2) != 0)
            {
                s += " ";//空格 
            }
            System.Text.Encoding chs = System.Text.Encoding.GetEncoding(charset);
            byte[] bytes = chs.GetBytes(s);
            string str = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two hex digits, with commas between them when fenge is set,
                // and all letters are lowercased at the end. So "ab" in an ASCII charset with
                // fenge gives "61,62".
                str += string.Format("{0:X2}", bytes[i]);
                if (fenge&&i!= bytes.Length-1)
                {
                    str += string.Format("{0}", ",");
                }
            }
            return str.ToLower();
        }
        public static string UnHex(string hex, string charset)
        {
            if (hex == null)
                throw new ArgumentNullException("hex");
            // Strips the separators that ToHex output or typed input may contain: commas,
            // newlines, backslashes and spaces.
            hex = hex.Replace(",", "");
            hex = hex.Replace("\n", "");
            hex = hex.Replace("\\", "");
            hex = hex.Replace(" ", "");
            if (hex.Length % 2 != 0)
            {
                hex += "20";//空格 
            }
            // Each pair of digits fills one byte, and the buffer length is half the digit count,
            // rounded down.
            byte[] buffer = new byte[hex.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
            {
                try
                {
                    // A pair that is not hex is rethrown as ArgumentException naming the hex
                    // parameter.
                    buffer[i] = byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    throw new ArgumentException("hex is not a valid hex number!", "hex");
                }
            }
            // The charset name must be one that Encoding.GetEncoding knows, otherwise this throws.
            // Text from ToHex, decoded with the same charset, comes back including any padding
            // space.
            System.Text.Encoding chs = System.Text.Encoding.GetEncoding(charset);
            return chs.GetString(buffer);
        }

        /// <summary>  
        /// 字符串转Ascii码  
        /// </summary>  
        /// <param name="str"></param>  
        /// <returns></returns>  
        public static byte[] strToAscii(string str)
        {
            // ASCIIEncoding replaces each character above 0x7F with '?', so non-ASCII text does
            // not survive a round trip through AsciiToStr.
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            return asciiEncoding.GetBytes(str);
        }

        /// <summary>  
        /// Ascii码转字符串  
        /// </summary>  
        /// <param name="bytes"></param>  
        /// <returns></returns>  
        public static string AsciiToStr(byte[] bytes)
        {
            // Bytes above 0x7F decode to '?'.
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            return asciiEncoding.GetString(bytes);
        }

        /// <summary>
        /// OJB转bool
        /// </summary>
        /// <param name="Obj"></param>
        /// <returns></returns>
        public static bool ObjectToBool(object Obj)
        {
            // DBNull counts as false. Anything else is converted to a 16-bit integer and is true
            // only when above zero: 1 and "2" give true, 0 and -1 give false, and a non-numeric
            // string throws.
            return (Obj != DBNull.Value && Convert.ToInt16(Obj) > 0);
        }

    }
}
