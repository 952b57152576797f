/*
 * Draws a random integer from a half-open range using UnityEngine.Random.
 */
using System.Collections.Generic;
using EF.Templete;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EF.Utils
{
    public class RandomUtil:Singleton<RandomUtil>
    {
        /// <summary>
        /// 左闭右开
        /// </summary>
        public int Range(int min,int max)
        {
            // An empty or reversed range logs an error and returns 0.
            if (max - min <= 0)
            {
                Error("max less or equal then min");
                return 0;
            }

            var total = max - min;
            int[] nums = new int[total];
            int[] roll = new int[total];
            for (int i = 0; i < nums.Length; i++)
            {
                nums[i] = min + i;
            }

            List<int> rollList = new List<int>();
            for (int i = 0; i < total; i++)
            {
                rollList.Add(i);
            }

            // The indices 0..total-1 are dealt into roll in random order, and index ends at the
            // slot that received the largest one, which is equally likely to be any slot. E.g. min
            // 3, max 6 and roll {1, 2, 0} select slot 1, returning 4.
            int rollMax = -999999999;
            int index = -1;
            for (int i = 0; i < total; i++)
            {
                int randomRollIndex = Random.Range(0, rollList.Count);
                roll[i] = rollList[randomRollIndex];
                rollList.RemoveAt(randomRollIndex);
                if (roll[i] > rollMax)
                {
                    rollMax = roll[i];
                    index = i;
                }
            }
            return nums[index];
        }
    }
}
