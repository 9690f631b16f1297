/*
 * Holds one card's login settings and turns them into a byte block that carries a length prefix, a
 * check byte and an XOR mask, and turns such a block back into fields. ToBytes lays out the
 * length, check byte, card type, date, the five text fields joined by a separator char with an end
 * marker, and then the 21 time words. DecodeAllBytes drops the length, removes the mask using the
 * stored check byte XOR the caller's chk, verifies the check and hands the rest to FromBytes. The
 * same chk must be used on both sides, and GetCheck and Encode are the shared primitives.
 */
using System;
using System.Linq;
using System.Text;

namespace ClientConfig
{
    public struct CardMem
    { 
        public int Len;
        public byte CardType;
        public string ConfigKey;        //唯一的配置的验证密码，从系统得到
        public string UserName;
        public string Password;
        public string Domain;           //这个是需要的
        public string Server;           //这个是需要的
        public string ValidDate;        //本卡的有效期结束时间，格式为yyyyMMdd，从系统得到
        /// <summary>
        /// Seven rows of three ints, serialized row by row as 84 bytes. FromBytes writes into this
        /// array, so it must already be allocated, as both constructors do.
        /// </summary>
        public int[,] ValidTime;        //7*3  DWORD  总共84个字节,从系统得到

        public   CardMem(byte cardtype)
        {
            this.Len = 0;              
            this.CardType = cardtype;       
            this.ConfigKey = "";     
            this.UserName = "";
            this.Password = "";
            this.Domain = "";
            this.Server = "";
            // The default expiry is ten years from now as an 8-digit yyyyMMdd string, which
            // ToBytes parses into a uint.
            this.ValidDate = System.DateTime.Now.AddYears(10).ToString("yyyyMMdd");
            ValidTime = new int[7, 3];
            int  i, j;
            for (i = 0; i < 7; i++)
            {
                for (j = 0; j <3; j++)
                {
                    ValidTime[i, j] = 0x0000173B;        //本周内的有效时间，0表示不允许登陆
                }
            }
        }
        public CardMem(string configkey, string user, string pwd, string domain)
        {
            this.Len = 0;              
            // This constructor always sets CardType to 2 and leaves Server empty.
            this.CardType = 2;       
            this.ConfigKey = configkey;     //唯一的配置的验证密码，从系统得到
            this.UserName = user;
            this.Password = pwd;
            this.Domain = domain;
            this.Server = "";
            this.ValidDate = System.DateTime.Now.AddYears(10).ToString("yyyyMMdd");

            ValidTime = new int[7, 3];
            int i, j;
            for (i = 0; i < 7; i++)
            {
                for (j = 0; j < 3; j++)
                {
                    ValidTime[i, j] = 0x0000173B;        //本周内的有效时间，0表示不允许登陆
                }
            }

        }

        /// <summary>
        /// 将本结构转换成有序的byte数组
        /// </summary>
        public byte[] ToBytes(byte chk)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ConfigKey);
            // 0xFFFE separates the fields. A field that itself contains this char splits into
            // extra parts, and FromBytes then rejects the block.
            sb.Append((char)0xFFFE);
            sb.Append(this.UserName);
            sb.Append((char)0xFFFE);
            sb.Append(this.Password);
            sb.Append((char)0xFFFE);
            sb.Append(this.Domain);
            sb.Append((char)0xFFFE);
            sb.Append(this.Server);
            sb.Append((char)0xFFFE);
            // The marker becomes the sixth part after Split, which is why FromBytes expects
            // exactly six parts.
            sb.Append("MIREVIK");          //承载末尾标记
            byte[] b1 = Encoding.Unicode.GetBytes(sb.ToString());

            // Example: with all five fields empty, the text is 5 separators plus 7 marker chars,
            // which is 12 UTF-16 chars or 24 bytes, so Len = 24 + 6 + 84 + 4 = 118. The layout is
            // then bytes 0-3 length, 4 check, 5 type, 6-9 date, 10-33 text and 34-117 times. Len
            // is also stored back into this struct.
            Len = b1.Length + 6 + 4 * 7 * 3 + 4;       //分别是：字段内容，校验和卡类型等，84字节有效时间，长度
            byte[] b = new byte[Len];
            // The length and every number below are written in the machine's byte order, as
            // BitConverter does.
            Array.Copy(BitConverter.GetBytes(Len), b, 4);
            b[5] = CardType;
            uint date;
            // A non-numeric ValidDate is stored as 0, which FromBytes reads back as the string
            // "0".
            if (!uint.TryParse(this.ValidDate, out date))
            {
                date = 0;
            }
            Array.Copy(BitConverter.GetBytes(date), 0, b, 6, 4);
            Array.Copy(b1, 0, b, 10, b1.Length);
            int ix = b1.Length + 10;
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Array.Copy(BitConverter.GetBytes(this.ValidTime[i, j]), 0, b, ix, 4);
                    ix += 4;
                }
           }

            // The check is the XOR of bytes 5 to the end, taken before masking. Byte 4 and the
            // length stay unmasked, so the reader can rebuild the mask key from byte 4.
            b[4] = GetCheck(b,5,Len-5);
            Encode(b, 5, Len - 5, (byte)(b[4] ^ chk));        //用校验值与chk的异或结果编码
            return b;
        }
        /// <summary>
        /// 根据byte[]分解出数据结构
        /// </summary>
        public bool DecodeAllBytes(byte[] Data,byte chk)
        {
            if (Data == null)
            {
                return false;
            }
            // Data must hold at least 5 bytes; shorter input makes this length negative or leaves
            // no data[0], and the method throws.
            int len = Data.Length - 4;
            byte[] data = new byte[len];
            Array.Copy(Data, 4, data, 0, len);
            // Once the 4 length bytes are dropped, data[0] is the unmasked check byte. It is read
            // before Encode because Encode also XORs index 0.
            byte check = data[0];
            // XOR is its own inverse, so masking again with check ^ chk restores the bytes that
            // ToBytes masked, provided chk matches.
            Encode(data, 0, len, (byte)(check ^ chk));
            byte gotcheck = GetCheck(data, 1, len - 1);

            if (check != gotcheck)
            {
                return false;
            }
            return FromBytes(data);
        }

        /// <summary>
        /// 根据byte[]分解出LogonCard
        /// </summary>
        public bool FromBytes(byte[] Data)
        {
            // Data comes without its length prefix: byte 0 is the check, 1 the type, 2-5 the date,
            // the text starts at 6 and the last 84 bytes are times. The text therefore spans ilen
            // - 90 bytes, and fewer than 90 bytes throws.
            int ilen = Data.Length;
            byte[] tagbytes = new byte[ilen - 84 -2-4];     
      
            this.CardType = Data[1];

            uint t = BitConverter.ToUInt32(Data, 2);
            this.ValidDate = t.ToString();
            Array.Copy(Data, 6, tagbytes, 0, tagbytes.Length);
            string tags = Encoding.Unicode.GetString(tagbytes);
            string[] arrvalues = tags.Split(new char[] { (char)0xFFFE });
            // Five fields plus the end marker give six parts; the marker's text itself is not
            // compared.
            if (arrvalues.Length != 6)
            {
                return false;
            }

            this.ConfigKey = arrvalues[0];
            this.UserName = arrvalues[1];
            this.Password = arrvalues[2];
            this.Domain = arrvalues[3];
            this.Server = arrvalues[4];
            int index = 0;
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    this.ValidTime[i, j] = BitConverter.ToInt32(Data, ilen - 84 + index);
                    index += 4;
                }
            }

            return true;
        }
        /// <summary>
        /// 得到Check，为Byte数组中指定区域内异或结果
        /// </summary>
        public static byte GetCheck(byte[] src, int from, int count)
        {
            // XOR of every byte in [from, from + count); an empty range gives 0.
            byte sum = 0;
            for (int i = from; i < from + count; i++)
            {
                sum = (byte)(sum ^ src[i]);
            }
            return sum;
        }

        /// <summary>
        /// 编码Bytes结果
        /// </summary>
        public static void Encode(byte[] src, int from, int count, byte CHK)
        {
            // Works in place with one key byte, so applying it twice with the same key leaves the
            // bytes unchanged.
            for (int i = from; i < from + count; i++)
            {
                src[i] = (byte)(src[i] ^ CHK);
            }
        }

        public byte GetCardUIDCheck(string cardno)
        {
            // XORs the four bytes of the card number read as a UInt32. For example, "258" is
            // 0x102, with bytes 02 01 00 00, giving 0x03. Non-numeric, negative or too-large input
            // returns 0.
            byte myCHKBYTE = 0;
            UInt32 n = 0;
            if (UInt32.TryParse(cardno, out n))
            {
                byte[] bytes = BitConverter.GetBytes(n);
                foreach (byte bb in bytes)
                {
                    myCHKBYTE =(byte) (myCHKBYTE ^ bb);
                }

            }
            return myCHKBYTE;
        }

    }
}
