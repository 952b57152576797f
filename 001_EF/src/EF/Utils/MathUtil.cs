/*
 * Float helpers for tolerance comparison, integer rounding, two-digit padding and Bezier
 * evaluation.
 */
using System;
using UnityEngine;

namespace EF.Utils
{
    public static class MathUtil
    {
        public static bool CompareFloat(float a, float b)
        {
            // Uses an absolute tolerance of 0.000001, whatever the magnitude of the values.
            return Mathf.Abs(a - b) < 0.000001f;
        }

        public static int CeilToInt(float value)
        {
            // Truncation goes toward zero, which is already the ceiling for negatives. So -2.5
            // gives -2, 2.3 gives 3, and 2.0 gives 2 through the tolerance check.
            int temp = (int)Math.Truncate(value);
            if (value < 0)
            {
                return temp;
            }
            else if (Mathf.Abs(temp - value) < 0.000001f)
            {
                return temp;
            }
            return temp + 1;
        }

        public static int FloorToInt(float value)
        {
            // Mirrors CeilToInt: 2.7 gives 2, -2.5 gives -3, and -2.0 gives -2.
            int temp = (int)Math.Truncate(value);
            if (value > 0)
            {
                return temp;
            }
            else if (Mathf.Abs(temp - value) < 0.000001f)
            {
                return temp;
            }
            return temp - 1;
        }

        public static string SupplementZero(int value)
        {
            return value < 10 ? "0" + value : value.ToString();
        }

        public static Vector3 Bezier(Vector3[] path, float percentage)
        {
            // Evaluates the Bernstein form, with binomial holding C(n, i) updated in place. For
            // three points (n = 2) the weights are 1, 2, 1. A percentage of 0 returns path[0] and
            // 1 returns the last point.
            var n = path.Length - 1;
            var point = Vector3.zero;
            float binomial = 1;
            for (var i = 0; i < path.Length; i++)
            {
                Vector3 item = binomial * Mathf.Pow(1 - percentage, n - i) * Mathf.Pow(percentage, i) * path[i];
                point += item;
                binomial = binomial * (n - i) / (i + 1);
            }
            return point;
        }
    }
}
