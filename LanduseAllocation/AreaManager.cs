/*
 * Tracks the area of each changeable landuse code, first counted from a LandusePattern, and shifts
 * area between codes while keeping their sum fixed. Codes are added with AddLanduseType, and
 * ResetArea then moves area among them. Removing a code gives its area to the others before
 * dropping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanduseAllocation
{
    public class AreaManager
    {
        Dictionary<int, int> dicLanduseArea = new Dictionary<int, int>();
        /// <summary>
        /// Sum of the areas counted when codes were added; only AddLanduseType changes it.
        /// </summary>
        int totalArea = 0;


        public Dictionary<int, int>.KeyCollection ChangeableLanduseLst { get { return dicLanduseArea.Keys; } }
        public int TotalArea { get { return totalArea; } }


        public void AddLanduseType(int landuseCode, LandusePattern initPattern)
        {
            // A repeated code is ignored, so the total is not counted twice.
            if (!dicLanduseArea.ContainsKey(landuseCode))
            {
                int area = initPattern.CountLanduseArea(landuseCode);

                dicLanduseArea.Add(landuseCode, area);
                totalArea += area;
            }
        }

        public void RemoveLanduseType(int landuseCode)
        {
            // Always keep one landuse type

            if (ChangeableLanduseLst.Count > 1 && ChangeableLanduseLst.Contains(landuseCode))
            {
                // Zeroing first spreads this code's area over the others, so their sum is kept.
                ResetArea(landuseCode, 0);
                dicLanduseArea.Remove(landuseCode);
            }            
        }

        public int GetLanduseArea(int landuseCode)
        {
            // Unknown codes report an area of zero.
            int area = 0;

            if (dicLanduseArea.ContainsKey(landuseCode))
            {
                area = dicLanduseArea[landuseCode];
            }
            return area;
        }

        public void ResetArea(int landuseCode, int newArea)
        {
            if (dicLanduseArea.ContainsKey(landuseCode))
            {
                // A lone type is left unchanged: no other type can take the change.
                if (dicLanduseArea.Count == 1)
                {
                    return;
                }

                // Example with A=10, B=20, C=30 and ResetArea(A, 15): the change is 5, the average
                // is 5/2=2 and the remainder is 1, giving A=14, B=18, C=28, with the total still
                // 60.
                int chgArea = newArea - dicLanduseArea[landuseCode];    // Determine the surplus or deficiency area
                int landuseTypeNum = dicLanduseArea.Count;
                int chgAreaAvg = chgArea / (landuseTypeNum - 1);       // Minus one changeable landuse to get even change area
                // Integer division truncates toward zero, so a negative change gives a negative
                // remainder, and the changed code takes it back.
                int chgAreaRem = chgArea % (landuseTypeNum - 1);

                dicLanduseArea[landuseCode] = newArea;
                // Values go into a fresh dictionary, so the one being enumerated is not changed
                // inside the loop.
                Dictionary<int, int> dicLanduseAreaNew = new Dictionary<int, int>();

                foreach (int lc in dicLanduseArea.Keys)
                {
                    int area;
                    if (lc != landuseCode)
                    {
                        area = dicLanduseArea[lc] - chgAreaAvg;        // Split the average
                        dicLanduseAreaNew.Add(lc, area);
                    }
                    else
                    {
                        area = dicLanduseArea[lc] - chgAreaRem;        // The remainder area will be contributed by changed landuse
                        dicLanduseAreaNew.Add(lc, area);
                    }
                }
                dicLanduseArea = dicLanduseAreaNew;
            }
        }

        public void ResetArea(Dictionary<int, int> dicLanduseAreaNew)
        {
            // Count total area and changed area
            int totalAreaNew = 0;
            int chgArea = 0;
            foreach (int lc in dicLanduseAreaNew.Keys)
            {
                totalAreaNew += dicLanduseAreaNew[lc];
                if (dicLanduseArea.Keys.Contains(lc))
                {
                    chgArea += dicLanduseArea[lc];
                }
            }

            // The new values apply only if they sum to the current area of the codes named;
            // otherwise nothing changes.
            if (totalAreaNew == chgArea)
            {
                foreach (int lc in dicLanduseAreaNew.Keys)
                {
                    dicLanduseArea[lc] = dicLanduseAreaNew[lc];
                }
            }
        }
    }
}
