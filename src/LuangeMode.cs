/*
 * Holds the program's global settings and helpers: the configuration values are read from
 * appSettings once, when the class is initialized, the driver functions come from commapi.dll,
 * Encrypt turns text into DES output in Base64, and TransJson2 reads a server reply into
 * myJsonBack2. Every field is set during type initialization, so a non-numeric UD value makes the
 * initialization of the whole class fail.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Patrol
{
    /// <summary>
    /// 程序全局设置: 由 App.config 的 appSettings 读入, 上传地址取自资源 upAddr.
    /// </summary>
    public static class LuangeMode
    {
        /// <summary>
        /// 数据库文件, 配置里的相对路径以程序目录为准.
        /// </summary>
        public static string mMdbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["mMdbPath"] ?? "patrol.mdb");
        /// <summary>
        /// Missing keys give empty strings rather than null, so callers can join these values into
        /// text without null checks.
        /// </summary>
        public static string CompanyName = ConfigurationManager.AppSettings["CompanyName"] ?? "";
        public static string StrUserName = ConfigurationManager.AppSettings["StrUserName"] ?? "";
        /// <summary>
        /// 1 显示上传按钮.
        /// </summary>
        public static int UD = Convert.ToInt32(ConfigurationManager.AppSettings["UD"] ?? "0");
        public static string StrProxy = ConfigurationManager.AppSettings["StrProxy"] ?? "";
        /// <summary>
        /// 上传服务器地址.
        /// </summary>
        public static string UPA = Properties.Resources.upAddr;

        #region 巡检器驱动 (1 表示成功)
        /// <summary>
        /// 1: 连接的是USB巡检器.
        /// </summary>
        [DllImport("commapi.dll", EntryPoint = "findA")]
        public static extern int findA();
        [DllImport("commapi.dll", EntryPoint = "OLED_USB_SHOW")]
        public static extern int OLED_USB_SHOW(byte[] data);
        /// <summary>
        /// 读出巡检器号(4字节)和记录(每条15字节).
        /// </summary>
        [DllImport("commapi.dll", EntryPoint = "OLED_KoGetData")]
        public static extern int OLED_KoGetData(byte[] id, ref int count, byte[,] records);
        [DllImport("commapi.dll", EntryPoint = "OLED_KoDeleteData")]
        public static extern int OLED_KoDeleteData();
        #endregion

        /// <summary>
        /// DES 加密, key 为8个字符, 返回 Base64 文本.
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] k = Encoding.UTF8.GetBytes(key);
                byte[] data = Encoding.UTF8.GetBytes(text);
                // The key bytes serve as both key and IV, and DES takes exactly 8 bytes, so the
                // key must encode to 8 UTF-8 bytes, as 8 ASCII characters do; 8 Chinese characters
                // give 24 bytes and the call throws.
                ICryptoTransform enc = des.CreateEncryptor(k, k);
                // In the default CBC mode with PKCS7 padding the output is the input rounded up to
                // the next multiple of 8 bytes: 5 bytes become 8 bytes and 12 Base64 characters,
                // and 8 bytes become 16 bytes and 24 characters.
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解析服务器的应答.
        /// </summary>
        public static myJsonBack2 TransJson2(string str)
        {
            return JsonConvert.DeserializeObject<myJsonBack2>(str);
        }
    }

    /// <summary>
    /// 服务器的应答.
    /// </summary>
    public class myJsonBack2
    {
        /// <summary>
        /// Json.NET leaves code at 0 when the reply has no code member.
        /// </summary>
        public int code;
    }
}
