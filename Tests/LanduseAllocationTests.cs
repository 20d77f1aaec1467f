/*
 * Tests the land-use model on the small grid from Grids: registering and removing layers in
 * LanduseManager, area quotas that keep their total, pattern scores, random patterns under quotas,
 * swaps that update totals step by step, and the measures of a single LanduseLayer.
 * AssertFixedCellsKept is shared with other test classes to check that generated patterns keep
 * fixed and NODATA cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanduseAllocation;
using Xunit;

namespace Tests
{
    public class LanduseAllocationTests
    {
        [Fact]
        public void Job5_LanduseManager_SetsUpProblemAndTellsChangeableCells()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = new LanduseManager();
                landuseMgr.LoadInitLandusePattern(grids.Write("init.txt", Grids.Init));
                string suit1 = grids.Write("s1.txt", 4, 5, (i, j) => Grids.Suit(1, i, j));
                // Code 1 gets separate suitability and cost files; code 2 below gets one file, and
                // code 3 is never registered in this test.
                landuseMgr.AddLanduseLayer(suit1, grids.Write("c1.txt", 4, 5, (i, j) => Grids.Cost(1, i, j)), 1);
                landuseMgr.AddLanduseLayer(grids.Write("s2.txt", 4, 5, (i, j) => Grids.Suit(2, i, j)), 2);
                LanduseLayer layer1 = landuseMgr.GetLanduseLayer(1);

                // A code already registered is ignored, files and all.
                landuseMgr.AddLanduseLayer(suit1, 1);
                Assert.Same(layer1, landuseMgr.GetLanduseLayer(1));
                // Cost(1, 3, 0) is 3 / 4 = 0.75, read from the cost file of the first
                // registration, so the repeated call replaced nothing.
                Assert.Equal(Grids.Cost(1, 3, 0), landuseMgr.GetLanduseLayer(1).GetCostAt(3, 0));
                // One file serves as both suitability and cost.
                Assert.Equal(Grids.Suit(2, 1, 4), landuseMgr.GetLanduseLayer(2).GetCostAt(1, 4));

                Assert.Equal(new List<int> { 1, 2 }, landuseMgr.ChangeableList);
                Assert.Null(landuseMgr.GetLanduseLayer(3));
                // (0, 0) holds 1 and (0, 2) holds 2, both registered codes.
                Assert.True(landuseMgr.IsChangeableAt(0, 0) && landuseMgr.IsChangeableAt(new LanduseRaster(0, 2)));
                // (2, 0) holds code 3, which has no layer here; (0, 4) holds the fixed 9 and (3,
                // 4) is NODATA.
                Assert.False(landuseMgr.IsChangeableAt(2, 0) || landuseMgr.IsChangeableAt(0, 4) || landuseMgr.IsChangeableAt(3, 4));

                // Removing a layer hands its area to the others.
                landuseMgr.RemoveLanduseLayer(2);
                Assert.Null(landuseMgr.GetLanduseLayer(2));
                Assert.Equal(new List<int> { 1 }, landuseMgr.ChangeableList);
                Assert.False(landuseMgr.IsChangeableAt(0, 2));
                // Code 1 had 6 cells and code 2 had 5, so code 1 now holds 6 + 5 = 11.
                Assert.Equal(11, landuseMgr.GetLanduseArea(1));
                // A code already removed is no longer known, and removing it again throws.
                Assert.Throws<KeyNotFoundException>(() => landuseMgr.RemoveLanduseLayer(2));
            }
        }

        [Fact]
        public void Job6_AreaQuotas_ResetOneOrAllKeepsTheTotal()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = grids.Manager();
                // The starting quotas equal the cell counts of each code in Init.
                Assert.Equal((6, 5, 5), (landuseMgr.GetLanduseArea(1), landuseMgr.GetLanduseArea(2), landuseMgr.GetLanduseArea(3)));

                // +3 for code 1: the others give 1 each, and code 1 gives back the remainder.
                landuseMgr.ResetLanduseArea(1, 9);
                // The total stays 16: 8 + 4 + 4 before and 6 + 5 + 5 after.
                Assert.Equal((8, 4, 4), (landuseMgr.GetLanduseArea(1), landuseMgr.GetLanduseArea(2), landuseMgr.GetLanduseArea(3)));

                // Codes 2 and 3 hold 4 + 4 = 8, and the new values 6 + 2 keep that sum, so they
                // are applied.
                landuseMgr.ResetLanduseArea(new Dictionary<int, int> { { 2, 6 }, { 3, 2 } });
                Assert.Equal((8, 6, 2), (landuseMgr.GetLanduseArea(1), landuseMgr.GetLanduseArea(2), landuseMgr.GetLanduseArea(3)));
                // A sum that differs changes nothing.
                landuseMgr.ResetLanduseArea(new Dictionary<int, int> { { 2, 7 }, { 3, 2 } });
                Assert.Equal((8, 6, 2), (landuseMgr.GetLanduseArea(1), landuseMgr.GetLanduseArea(2), landuseMgr.GetLanduseArea(3)));
            }
        }

        [Fact]
        public void AreaManager_RemoveKeepsTotalAndLastType_LoneTypeIsNotReset()
        {
            using (Grids grids = new Grids())
            {
                LandusePattern init = Grids.Load(grids.Write("init.txt", Grids.Init));
                AreaManager areaManager = new AreaManager();
                areaManager.AddLanduseType(1, init);
                areaManager.AddLanduseType(2, init);
                // Adding code 1 again is ignored, so the total stays 6 + 5 = 11.
                areaManager.AddLanduseType(1, init);
                Assert.Equal(11, areaManager.TotalArea);

                // The removed type's 5 cells go to the remaining type, which then holds the whole
                // 11.
                areaManager.RemoveLanduseType(2);
                Assert.Equal((11, 11), (areaManager.TotalArea, areaManager.GetLanduseArea(1)));
                // Removing the only type left is expected to keep it listed.
                areaManager.RemoveLanduseType(1);
                Assert.Equal(new[] { 1 }, areaManager.ChangeableLanduseLst);
                // With one type there is nothing to trade with, so the quota is expected to stay
                // 11.
                areaManager.ResetArea(1, 3);
                Assert.Equal(11, areaManager.GetLanduseArea(1));
            }
        }

        [Fact]
        public void Job7_LoadLandusePattern_ScoresInUnitRangeAndWeightedGoal()
        {
            using (Grids grids = new Grids())
            {
                LandusePattern pattern = grids.Manager().LoadLandusePattern(grids.InitFile);
                foreach (float score in new[] { pattern.Suit, pattern.Comp, pattern.Cost })
                {
                    Assert.InRange(score, 0f, 1f);
                }
                // The perimeter bounds are set before scoring, so Comp is that of a fresh clone.
                Assert.True(pattern.Comp > 0);
                Assert.Equal(pattern.Clone().Comp, pattern.Comp);
                // The goal is checked as a weighted sum where cost is subtracted: 0.5 Suit + 2
                // Comp - 3 Cost.
                Assert.Equal(0.5f * pattern.Suit + 2 * pattern.Comp - 3 * pattern.Cost, pattern.GetGoalFun(0.5f, 2, 3), 1e-4f);
            }
        }

        [Fact]
        public void Job8_GenerateRandomPattern_KeepsFixedAndNoDataCellsAndQuotas()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = grids.Manager();
                // Raises the quota of code 3 from 5 to 9; the generated pattern must then match
                // each quota, including nine cells of code 3.
                landuseMgr.ResetLanduseArea(3, 9);
                LandusePattern pattern = landuseMgr.GenerateRandomPattern();
                foreach (int code in landuseMgr.ChangeableList)
                {
                    Assert.Equal(landuseMgr.GetLanduseArea(code), pattern.CountLanduseArea(code));
                }
                Assert.Equal(9, pattern.CountLanduseArea(3));
                AssertFixedCellsKept(landuseMgr.InitPattern, pattern);
                Assert.InRange(pattern.Suit, 0f, 1f);
            }
        }

        /// <summary>
        /// Cells the initial manager marks as not changeable must keep their initial code; every
        /// other cell must hold one of the changeable codes.
        /// </summary>
        internal static void AssertFixedCellsKept(LandusePattern init, LandusePattern pattern)
        {
            for (int i = 0; i < init.RowCount; i++)
            {
                for (int j = 0; j < init.ColCount; j++)
                {
                    if (!init.LuMgr.IsChangeableAt(i, j))
                    {
                        Assert.Equal(init.GetLanduseAt(i, j), pattern.GetLanduseAt(i, j));
                    }
                    else
                    {
                        Assert.Contains(pattern.GetLanduseAt(i, j), init.LuMgr.ChangeableList);
                    }
                }
            }
        }

        [Fact]
        public void Job9_EditPattern_SwapKeepsTotalsEqualToRescan_CloneIsDeep()
        {
            using (Grids grids = new Grids())
            {
                LandusePattern pattern = grids.Manager().LoadLandusePattern(grids.InitFile);
                // Init holds 2 at (0, 2), 3 at (2, 0) and five cells of code 3.
                Assert.Equal((2, 3, 5), (pattern.GetLanduseAt(0, 2), pattern.GetLanduseAt(new LanduseRaster(2, 0)), pattern.CountLanduseArea(3)));
                // GetSuitAt and GetCostAt read the layer of the code given, whatever code the cell
                // holds.
                Assert.Equal((Grids.Suit(3, 2, 1), Grids.Cost(2, 2, 1)), (pattern.GetSuitAt(3, 2, 1), pattern.GetCostAt(2, new LanduseRaster(2, 1))));
                // (3, 4) is the NODATA cell, while (0, 4) holds the fixed 9 and is not null.
                Assert.True(pattern.IsNullValueAt(3, 4) && !pattern.IsNullValueAt(0, 4));
                Assert.True(pattern.IsInsied(new LanduseRaster(3, 4)));
                // Row 4 and column -1 lie just outside the 4 x 5 grid.
                Assert.False(pattern.IsInsied(new LanduseRaster(4, 0)) || pattern.IsInsied(new LanduseRaster(0, -1)));
                // Code 9 has no layer, so asking for its suitability throws.
                Assert.Throws<KeyNotFoundException>(() => pattern.GetSuitAt(9, 0, 4));

                LandusePattern original = pattern.Clone();
                // Columns 0 to 3 only, so every swap is between changeable cells and never touches
                // the fixed column or the NODATA cell.
                List<LanduseRaster> cells = new List<LanduseRaster>();
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        cells.Add(new LanduseRaster(i, j));
                    }
                }
                // A fixed seed makes the 200 swaps the same on every run.
                Random rnd = new Random(7);
                for (int k = 0; k < 200; k++)
                {
                    pattern.Swap(cells[rnd.Next(cells.Count)], cells[rnd.Next(cells.Count)]);
                    // A fresh clone serves as a full recount, and the totals that Swap keeps up
                    // step by step must match it after each swap.
                    LandusePattern rescan = pattern.Clone();
                    Assert.Equal(rescan.TotalPerimeter, pattern.TotalPerimeter);
                    Assert.Equal(rescan.TotalSuit, pattern.TotalSuit, 1e-4f);
                    Assert.Equal(rescan.TotalCost, pattern.TotalCost, 1e-4f);
                    Assert.Equal(rescan.Comp, pattern.Comp, 1e-4f);
                }
                // Swaps only exchange codes, so code 3 still covers 5 cells after all 200.
                Assert.Equal(5, pattern.CountLanduseArea(3));
                // The clone taken before the swaps kept its own grid.
                Assert.Equal(new[] { 1, 1, 2, 2, 9 }, new[] { 0, 1, 2, 3, 4 }.Select(j => original.GetLanduseAt(0, j)));
            }
        }

        [Fact]
        public void Job10_LanduseLayer_MeasuresOneLanduse_LayerOfAnotherSizeIsDropped()
        {
            using (Grids grids = new Grids())
            {
                // Code 1 lies at (0, 0), (0, 1) and (1, 0); the 9 values in the layers sit on
                // cells of code 0 and must not count.
                LandusePattern pattern = Grids.Load(grids.Write("p.txt", "1 1 0/1 0 0"));
                LanduseLayer layer = new LanduseLayer(pattern, 1);
                layer.LoadSuitibilityFile(grids.Write("s.txt", "0.5 0.25 9/0.125 9 9"));
                layer.LoadCostLayerFile(grids.Write("c.txt", "1 2 9/-9999 9 9"));
                // 0.5 + 0.25 + 0.125 = 0.875 over the three cells of code 1.
                Assert.Equal(0.875f, layer.CalculateSuitibility(pattern));
                // 1 + 2 from the first row, and the NODATA cost at (1, 0) adds 0, giving 3.
                Assert.Equal(3f, layer.CalculateCost(pattern));
                Assert.Equal(0f, layer.GetCostAt(new LanduseRaster(1, 0)));
                Assert.Equal(0.25f, layer.GetSuitibilityAt(new LanduseRaster(0, 1)));

                // Sides on the grid border count, as do sides towards another code.
                Assert.Equal(2f, layer.CountEdge(new LanduseRaster(0, 0), pattern));
                // (0, 1) has the top border, code 0 on its right and code 0 below, which makes 3
                // sides; its left side faces code 1.
                Assert.Equal(3f, layer.CountEdge(new LanduseRaster(0, 1), pattern));
                // The smallest perimeter for an area of 3 is that of a circle, 2 sqrt(3 pi).
                double minEdge = 2 * Math.Sqrt(3 * Math.PI);
                // The perimeter here is 2 + 3 + 3 = 8, and the largest is 3 cells x 4 sides = 12,
                // so compactness is 1 minus the place of 8 between those bounds.
                Assert.Equal(1 - (8 - minEdge) / (12 - minEdge), layer.CalculateCompactness(pattern), 1e-4);

                // A 3 x 2 layer does not fit the 2 x 3 pattern, so it is dropped and every
                // suitability then reads as 0.
                layer.LoadSuitibilityFile(grids.Write("t.txt", "1 1/1 1/1 1"));
                Assert.Equal(0f, layer.GetSuitibilityAt(0, 0));
                Assert.Equal(0f, layer.CalculateSuitibility(pattern));
            }
        }
    }
}
