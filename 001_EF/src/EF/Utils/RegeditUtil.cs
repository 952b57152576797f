/*
 * Thin wrappers over Unity PlayerPrefs for string, int and float values under string keys.
 */
using UnityEngine;

namespace EF.Utils
{
    public class RegeditUtil
    {
        static public string ReadString(string key)
        {
            // Missing keys read as "" here and as -1 in ReadInt and ReadFloat, so a stored -1
            // looks the same as no value; call HasKey to tell them apart.
            if (!HasKey(key)) return "";
            return PlayerPrefs.GetString(key);
        }

        static public void WriteString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        static public int ReadInt(string key)
        {
            if (!HasKey(key)) return -1;
            return PlayerPrefs.GetInt(key);
        }

        static public void WriteInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        static public float ReadFloat(string key)
        {
            if (!HasKey(key)) return -1;
            return PlayerPrefs.GetFloat(key);
        }

        static public void WriteFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        static public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }
    }
}
