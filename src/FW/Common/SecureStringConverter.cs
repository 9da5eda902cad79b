/*
 * Converts between plain strings and SecureString: Encode copies each character into a new
 * read-only SecureString, and Decode copies it back out through an unmanaged buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// パスワード文字列と SecureString の変換
    /// </summary>
    public static class SecureStringConverter
    {
        /// <summary>
        /// 文字列を SecureString にする
        /// </summary>
        public static SecureString Encode(string value)
        {
            SecureString secure = new SecureString();
            // A null input yields an empty read-only SecureString rather than throwing.
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// SecureString を文字列に戻す
        /// </summary>
        public static string Decode(SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // The finally block zeroes and frees the unmanaged copy even if the conversion
                // throws.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
