/*
 * Static helpers that turn raw byte arrays into a Unity texture or sprite, a UTF-8 string without
 * a leading byte-order mark, a big-endian integer or a boolean.
 */
using System;
using System.Text;
using UnityEngine;
using System.Net;

namespace EF.Utils
{
    public class BinaryConverter
    {

        public static Texture2D ToTexture2D(byte[] bytes)
        {
            // The 1x1 size is a placeholder: LoadImage resizes the texture to the decoded image.
            Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            tex.LoadImage(bytes);
            return tex;
        }

        public static Sprite ToImage(Texture2D tex)
        {
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
        }

        public static string ToString(byte[] bytes)
        {
            string ret = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            if (string.IsNullOrEmpty(ret)) return ret;
            // U+FEFF is the byte-order mark, which UTF-8 decoding keeps as the first character.
            if (ret[0] == 0xfeff)
            {
                ret = ret.Substring(1);
            }

            return ret;
        }

        public static int ToInt(byte[] bytes)
        {
            int ret = 0;
            // Lengths 1, 2 and 4 are read big-endian, e.g. {0x01, 0x02} gives 258; any other
            // length leaves ret at 0 and returns 0.
            switch (bytes.Length)
            {
                case 1:
                    return bytes[0];
                case 2:
                    return IPAddress.NetworkToHostOrder(System.BitConverter.ToInt16(bytes, 0));
                case 4:
                    ret = System.BitConverter.ToInt32(bytes, 0);
                    break;
            }
            return IPAddress.NetworkToHostOrder(ret);
        }

        public static bool ToBoolean(byte[] bytes)
        {
            return BitConverter.ToBoolean(bytes, 0);
        }
    }
}
