/*
 * Reads and converts integers between byte arrays and a chosen byte order. TryReverse reverses the
 * array in place, and only when the requested order differs from the machine's. ToInt32 copies its
 * four bytes first, so the caller's array is never changed.
 */
using System;

namespace DataTransfer
{
    /// <summary>
    /// バイト順
    /// </summary>
    public enum Endian
    {
        Big,
        Little,
    }

    public static class EndianExtensions
    {
        /// <summary>
        /// 指定のバイト順がマシンと異なるとき、配列をその場で反転して返す。
        /// </summary>
        public static byte[] TryReverse(this byte[] data, Endian endian)
        {
            // Example: on a little-endian machine, Endian.Big gives false on the left against true
            // on the right, so the bytes are reversed; Endian.Little leaves them as they are.
            if ((endian == Endian.Little) != BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return data;
        }

        /// <summary>
        /// startIndex からの4バイトを指定のバイト順で読む。配列は変更しない。
        /// </summary>
        public static int ToInt32(this byte[] data, int startIndex, Endian endian)
        {
            byte[] bytes = new byte[4];
            Array.Copy(data, startIndex, bytes, 0, 4);
            return BitConverter.ToInt32(bytes.TryReverse(endian), 0);
        }

        /// <summary>
        /// 先頭2バイトをマシンのバイト順で読む。
        /// </summary>
        public static short ToShort(this byte[] data)
        {
            return BitConverter.ToInt16(data, 0);
        }
    }
}
