/*
 * Reorders a list in place by repeatedly swapping two randomly chosen positions, with one overload
 * per element type. Each call creates its own Random seeded from the current clock ticks, so the
 * calls share no state and need no particular order.
 */
using System;
using System.Collections.Generic;

namespace CommonOperation
{
    public static class ListOperator
    {
        /// <summary>
        /// 打乱List中的元素顺序
        /// </summary>
        /// <param name="list"></param>
        public static void ShuffleList(List<object> list)
        {
            // The seed is the clock's tick count narrowed to int.
            Random rd = new Random((int)DateTime.Now.Ticks);
            int listCount = list.Count;
            int index1,index2;
            object obj;
            if(listCount != 0)
            {
                // Performs Count/2 swaps, e.g. 7 elements give 3 swaps; a swap whose two indices
                // match leaves the list unchanged.
                for(int i=0;i<listCount/2;i++)
                {
                    // Next(listCount) returns 0 to listCount-1, so both indices stay in range.
                    index1 = rd.Next(listCount);
                    index2 = rd.Next(listCount);
                    obj = list[index1];
                    list[index1] = list[index2];
                    list[index2] = obj;
                }
            }
        }

        public static void ShuffleList(List<LanduseAllocation.LanduseRaster> list)
        {
            Random rd = new Random((int)DateTime.Now.Ticks);
            int listCount = list.Count;
            int index1, index2;
            LanduseAllocation.LanduseRaster obj;
            if (listCount != 0)
            {
                // This overload makes one swap per element, e.g. 7 swaps for 7 rasters.
                for (int i = 0; i < listCount; i++)
                {
                    index1 = rd.Next(listCount);
                    index2 = rd.Next(listCount);
                    obj = list[index1];
                    list[index1] = list[index2];
                    list[index2] = obj;
                }
            }
        }

        public static void ShuffleList(List<LanduseAllocation.LandusePatch> list)
        {
            Random rd = new Random((int)DateTime.Now.Ticks);
            int listCount = list.Count;
            int index1, index2;
            LanduseAllocation.LandusePatch obj;
            if (listCount != 0)
            {
                // This overload also makes one swap per element.
                for (int i = 0; i < listCount; i++)
                {
                    index1 = rd.Next(listCount);
                    index2 = rd.Next(listCount);
                    obj = list[index1];
                    list[index1] = list[index2];
                    list[index2] = obj;
                }
            }
        }
    }
}
