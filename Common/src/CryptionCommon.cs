/*
 * Hashes text with MD5 over its UTF-8 bytes and returns the digest as lowercase hexadecimal.
 */
using System.Security.Cryptography;
using System.Text;

namespace FilesOperation
{
    /// <summary>
    /// 加密
    /// </summary>
    public static class CryptionCommon
    {
        /// <summary>
        /// 文本的 MD5（UTF-8，32 位小写十六进制）
        /// </summary>
        public static string MD5(string strText)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(strText)))
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte digest yields
                    // 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
