/*
 * String helpers: StringConcat overloads that join their arguments, and Utf8WithoutBOM, which
 * removes a leading byte-order mark.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;


public static class StringExtension
{
    #region StringConcat

    public static string StringConcat(this string s, string s1)
    {
        return s + s1;
    }

    public static string StringConcat(this string s, string s1, string s2)
    {
        return s + s1 + s2;
    }

    public static string StringConcat(this string s, string s1, string s2, string s3)
    {
        return s + s1 + s2 + s3;
    }

    public static string StringConcat(this string s, params object[] value)
    {
        for (int i = 0; i < value.Length; i++)
        {
            // ToString is called on each value, e.g. "a".StringConcat(1, true) gives "a1True"; a
            // null element throws NullReferenceException.
            s += value[i].ToString();
        }
        return s;
    }

    #endregion

    #region 判断文件的编码类型

    /// <summary>
    /// UTF8 BOM 的3个字节 (EF BB BF), read as UTF-8: the one char U+FEFF
    /// </summary>
    private static char[] BOM = new char[]{(char)0xfeff};

    public static string Utf8WithoutBOM(this string origin)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < BOM.Length; i++)
        {
            sb.Append(BOM[i]);
        }
        // Ordinal prefix check; only one leading U+FEFF is removed, so a string that starts with
        // two keeps the second.
        if (origin.StartsWith(sb.ToString(), StringComparison.Ordinal))
        {
            return origin.Substring(BOM.Length);
        }
        return origin;
    }

    #endregion
}
