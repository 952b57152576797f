/*
 * Turns text cells from configuration tables into typed values. ConvertCell switches on a type
 * name such as "int" or "Vector3[]" and calls the matching parser. Vector components and int
 * arrays are split on commas, and lists of vectors are split on semicolons. Numbers go through the
 * current culture's standard Parse methods, so malformed text throws.
 */
using System;
using UnityEngine;

namespace EF.Setting {
    public class Converter {
        const char COMMA = ',';
        const char SEMICOLON = ';';

        public static Vector3 ToVector3(string context) {
            string[] data = context.Split(COMMA);
            // Needs at least three comma-separated parts: "1,2,3" gives (1,2,3), and fewer parts
            // throw IndexOutOfRangeException.
            return new Vector3(float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]));
        }

        public static Vector4 ToVector4(string context) {
            string[] data = context.Split(COMMA);
            // The fourth component is optional and defaults to 0, so "1,2,3" gives (1,2,3,0).
            return new Vector4(float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]), data.Length > 3 ? float.Parse(data[3]) : 0f);
        }

        public static Vector3[] ToVector3Array(string context) {
            var line = context.Split(SEMICOLON);
            // The segment after the last semicolon is dropped. "1,2,3;4,5,6;" splits into three
            // parts and yields two vectors, while text without any ';' yields an empty array.
            var data = new Vector3[line.Length - 1];
            for (int i = 0; i < line.Length - 1; i++) {
                // An empty segment leaves its slot at (0,0,0) instead of throwing.
                if (string.IsNullOrEmpty(line[i])) {
                    //如果数据为空，则不处理
                } else
                    data[i] = ToVector3(line[i]);
            }
            return data;
        }

        public static int[] ToIntArray(string context) {
            var line = context.Split(COMMA);
            var data = new int[line.Length];
            for (int i = 0; i < line.Length; i++) {
                // Empty entries become 0, so "1,,3" gives [1,0,3] and "" gives [0].
                if (string.IsNullOrEmpty(line[i])) {
                    //如果数据为空，则不处理
                } else
                    data[i] = int.Parse(line[i]);
            }
            return data;
        }

        public static bool ToBool(string context) {
            // Only "false" in any letter case, after trimming, yields false; any other text,
            // including "0" or an empty string, counts as true.
            if (context.Trim().Equals("false", System.StringComparison.OrdinalIgnoreCase))
                return false;
            else
                return true;
        }

        public static int ToInt(string context) {
            return int.Parse(context);
        }

        public static double ToDouble(string context) {
            return double.Parse(context);
        }

        public static long ToLong(string context) {
            return long.Parse(context);
        }

        public static float ToFloat(string context) {
            return float.Parse(context);
        }

        /// <summary>
        /// 将txt里面的一个单元格数据转换成配置文件CSharpClass要求的类型
        /// </summary>
        /// <param name="type"></param>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static object ConvertCell(string type, string cell) {
            switch (type) {
                case "string":
                    return cell;
                case "int":
                    return ToInt(cell);
                case "double":
                    return ToDouble(cell);
                case "Vector3":
                    return ToVector3(cell);
                case "Vector4":
                    return ToVector4(cell);
                case "Vector3[]":
                    return ToVector3Array(cell);
                case "int[]":
                    return ToIntArray(cell);
                case "bool":
                    return ToBool(cell);
                case "long":
                    return ToLong(cell);
                case "float":
                    return ToFloat(cell);
            }
            // An unknown type name returns null instead of throwing.
            return null;
        }
    }
}
