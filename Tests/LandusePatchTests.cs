/*
 * Checks LandusePatch against a plain 4-connected flood fill on shapes that are hard for scan-line
 * filling: an L, a U opening upward, a column hanging off a span's end, a ring touching every
 * border, and two regions parted only by pattern2. The gathered area and the mask must equal the
 * flood fill's, AsignLanduse must write exactly that region, and BreakIntoTwoPatches must split
 * the cells in gathering order without losing any.
 */
using System.Collections.Generic;
using LanduseAllocation;
using Xunit;

namespace Tests
{
    public class LandusePatchTests
    {
        // The expected patch: the seed's 4-connected region where pattern1 holds 1 and pattern2 holds 7.
        private static bool[,] Region(LandusePattern pattern1, LandusePattern pattern2, int seedRow, int seedCol)
        {
            // Stands as the expected result for ScanLineSeedFillDiff, using a stack instead of
            // recursion.
            bool[,] region = new bool[pattern1.RowCount, pattern1.ColCount];
            Stack<LanduseRaster> stack = new Stack<LanduseRaster>();
            stack.Push(new LanduseRaster(seedRow, seedCol));
            while (stack.Count != 0)
            {
                LanduseRaster cell = stack.Pop();
                // Cells outside the grid or already taken are dropped here, so neighbours can be
                // pushed below without bounds checks.
                if (!pattern1.IsInsied(cell) || region[cell.Row, cell.Col]) continue;
                if (pattern1.GetLanduseAt(cell) != 1 || pattern2.GetLanduseAt(cell) != 7) continue;
                region[cell.Row, cell.Col] = true;
                stack.Push(new LanduseRaster(cell.Row + 1, cell.Col));
                stack.Push(new LanduseRaster(cell.Row - 1, cell.Col));
                stack.Push(new LanduseRaster(cell.Row, cell.Col + 1));
                stack.Push(new LanduseRaster(cell.Row, cell.Col - 1));
            }
            return region;
        }

        private static bool[,] CellsHolding(LandusePattern pattern, int code)
        {
            bool[,] cells = new bool[pattern.RowCount, pattern.ColCount];
            for (int i = 0; i < pattern.RowCount; i++)
            {
                for (int j = 0; j < pattern.ColCount; j++)
                {
                    cells[i, j] = pattern.GetLanduseAt(i, j) == code;
                }
            }
            return cells;
        }

        [Theory]
        [InlineData("L", "1 0 0 0/1 0 0 0/1 1 1 0/0 0 0 0", "", 0, 0)]
        [InlineData("U opening upward", "1 0 1/1 0 1/1 1 1", "", 2, 1)]
        [InlineData("one-cell column below the span's right end", "1 1 1/0 0 1/0 0 1", "", 0, 0)]
        [InlineData("ring touching all four borders", "1 1 1/1 0 1/1 1 1", "", 0, 1)]
        [InlineData("two patches side by side, parted by pattern2", "1 1 1 1/1 1 1 1", "7 7 8 7/7 7 8 7", 1, 1)]
        public void Job11_ScanLineSeedFillDiff_GathersTheSeedsRegionOnce(string shape, string rows1, string rows2, int seedRow, int seedCol)
        {
            using (Grids grids = new Grids())
            {
                LandusePattern pattern1 = Grids.Load(grids.Write("p1.txt", rows1));
                // An empty rows2 turns pattern2 into pattern1 with every 1 made 7, so only
                // pattern1's shape decides the region, e.g. "1 0 1" becomes "7 0 7".
                LandusePattern pattern2 = Grids.Load(grids.Write("p2.txt", rows2 != "" ? rows2 : rows1.Replace('1', '7')));
                bool[,] region = Region(pattern1, pattern2, seedRow, seedCol);
                int regionArea = 0;
                foreach (bool inRegion in region)
                {
                    if (inRegion) regionArea++;
                }

                LandusePatch patch = new LandusePatch();
                bool[,] mask = new bool[pattern1.RowCount, pattern1.ColCount];
                // The mask is passed in empty, and the fill marks the cells it gathers, so it can
                // be compared cell for cell.
                patch.ScanLineSeedFillDiff(new LanduseRaster(seedRow, seedCol), pattern1, 1, pattern2, 7, mask);
                // The shape name becomes the failure message, so a failing case can be told apart.
                Assert.True(regionArea == patch.Area, shape);
                Assert.Equal(region, mask);

                // Writing to a clone leaves pattern1 as it was for the later steps.
                LandusePattern target = pattern1.Clone();
                patch.AsignLanduse(target, 5);
                Assert.Equal(region, CellsHolding(target, 5));

                // The cut follows the order of gathering: the seed comes first, and no cell is lost.
                LandusePatch[] parts = patch.BreakIntoTwoPatches(1);
                // For the 5-cell L, a cut of 1 gives parts of 1 and 4.
                Assert.Equal((1, regionArea - 1), (parts[0].Area, parts[1].Area));
                target = pattern1.Clone();
                parts[0].AsignLanduse(target, 5);
                parts[1].AsignLanduse(target, 6);
                Assert.Equal(5, target.GetLanduseAt(seedRow, seedCol));
                Assert.Equal(regionArea - 1, target.CountLanduseArea(6));

                // A cut past the area keeps every cell in the first part and leaves the second
                // empty.
                parts = patch.BreakIntoTwoPatches(regionArea + 2);
                Assert.Equal((regionArea, 0), (parts[0].Area, parts[1].Area));
            }
        }
    }
}
