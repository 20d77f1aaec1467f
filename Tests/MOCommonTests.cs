/*
 * Tests the multi-objective helpers. EIGSGenerator must give each changeable cell its best code
 * for one objective while keeping quotas and fixed cells. MOLandusePattern holds an objective
 * vector that follows its objective list, uses non-strict dominance where higher is better, and
 * measures Euclidean distance. Swaps on a clone must leave the original and its vector alone.
 * DominatedSet keeps only mutually non-dominated patterns, in the order they were added. Sample
 * resolves the data files shipped with the tests and is also used by the end-to-end test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanduseAllocation;
using MOCommon;
using Xunit;

namespace Tests
{
    public class MOCommonTests
    {
        /// <summary>
        /// Cost comes first, so ObjectiveVector[0] is cost and [1] is suitability in these tests.
        /// </summary>
        private static readonly List<EnuObjective> CostAndSuit = new List<EnuObjective> { EnuObjective.cost, EnuObjective.suitibility };

        [Fact]
        public void Job12_GenerateEIGS_GivesBestCodePerCellUnderQuotas()
        {
            using (Grids grids = new Grids())
            {
                // Code 1 is best on the left half, code 2 on the right; quotas of half each.
                LanduseManager landuseMgr = new LanduseManager();
                // Six cells of each code give quotas of 6, which is exactly half of the 3 x 4
                // grid.
                landuseMgr.LoadInitLandusePattern(grids.Write("init.txt", "1 2 1 2/2 1 2 1/1 2 1 2"));
                landuseMgr.AddLanduseLayer(grids.Write("s1.txt", 3, 4, (i, j) => j < 2 ? 0.9f : 0.2f), 1);
                landuseMgr.AddLanduseLayer(grids.Write("s2.txt", 3, 4, (i, j) => j < 2 ? 0.1f : 0.7f), 2);
                LandusePattern best = new EIGSGenerator(landuseMgr).GenerateEIGS(EnuObjective.suitibility);
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        Assert.Equal(j < 2 ? 1 : 2, best.GetLanduseAt(i, j));
                    }
                }
                // Suit is expected to reach 1 when every cell holds its better code.
                Assert.Equal(1f, best.Suit);
                // The test expects null when the cost objective is asked for on this setup.
                Assert.Null(new EIGSGenerator(landuseMgr).GenerateEIGS(EnuObjective.cost));
            }
        }

        [Fact]
        public void GenerateEIGS_KeepsQuotasAndFixedCells_BeatsRandomOnSample()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = grids.Manager();
                // Code 2 goes from 5 to 9 cells, so the quotas differ from the initial counts, and
                // the result must still meet each one.
                landuseMgr.ResetLanduseArea(2, 9);
                LandusePattern best = new EIGSGenerator(landuseMgr).GenerateEIGS(EnuObjective.suitibility);
                foreach (int code in landuseMgr.ChangeableList)
                {
                    Assert.Equal(landuseMgr.GetLanduseArea(code), best.CountLanduseArea(code));
                }
                LanduseAllocationTests.AssertFixedCellsKept(landuseMgr.InitPattern, best);
            }

            LanduseManager sampleMgr = new LanduseManager();
            sampleMgr.LoadInitLandusePattern(Sample("landuse.txt"));
            for (int code = 1; code <= 3; code++)
            {
                sampleMgr.AddLanduseLayer(Sample("suit" + code + ".txt"), Sample("cost" + code + ".txt"), code);
            }
            // On the sample data, the pattern built for suitability must score higher on
            // suitability than a random one.
            Assert.True(new EIGSGenerator(sampleMgr).GenerateEIGS(EnuObjective.suitibility).Suit > sampleMgr.GenerateRandomPattern().Suit);
        }

        internal static string Sample(string name)
        {
            // Resolves the name under a data folder beside the test assembly.
            return Path.Combine(AppContext.BaseDirectory, "data", name);
        }

        [Fact]
        public void Job13_MOLandusePattern_ObjectiveVectorDominanceDistanceSwapsAndClone()
        {
            using (Grids grids = new Grids())
            {
                LandusePattern pattern = grids.Manager().LoadLandusePattern(grids.InitFile);
                MOLandusePattern moPattern = new MOLandusePattern(pattern, CostAndSuit);
                Assert.Equal(new[] { pattern.Cost, pattern.Suit }, moPattern.ObjectiveVector);

                // Equal vectors dominate each other; higher is better.
                MOLandusePattern other = new MOLandusePattern(pattern, CostAndSuit);
                // Equal vectors count as dominating each other, so dominance here is not strict.
                Assert.True(moPattern.IsDominate(other) && other.IsDominate(moPattern));
                other.ObjectiveVector = new[] { moPattern.ObjectiveVector[0] + 3, moPattern.ObjectiveVector[1] + 4 };
                Assert.True(other.IsDominate(moPattern) && !moPattern.IsDominate(other));
                // The gaps of 3 and 4 give sqrt(9 + 16) = 5.
                Assert.Equal(5f, moPattern.EuclidDistTo(other), 1e-4f);

                // Swaps on a clone leave the original alone, and the clone's vector fits its own pattern.
                int[,] cells = TxtRasterFileIO.TxtRaterFileReader.LoadInt(grids.InitFile);
                // The original vector is copied before the clone is taken, so a shared array would
                // show up as a change below.
                float[] vector = (float[])moPattern.ObjectiveVector.Clone();
                MOLandusePattern clone = moPattern.Clone();
                clone.RandomSwapMany(2);
                for (int i = 0; i < pattern.RowCount; i++)
                {
                    for (int j = 0; j < pattern.ColCount; j++)
                    {
                        Assert.Equal(cells[i, j], pattern.GetLanduseAt(i, j));
                    }
                }
                Assert.Equal(vector, moPattern.ObjectiveVector);
                // A fresh clone of the swapped pattern recounts Cost, which the clone's stored
                // vector must match.
                Assert.Equal(clone.Pattern.Clone().Cost, clone.ObjectiveVector[0], 1e-4f);
                Assert.Equal(clone.Pattern.Clone().Suit, clone.ObjectiveVector[1], 1e-4f);
                Assert.Equal(6, clone.Pattern.CountLanduseArea(1));

                // One swap updates the vector too.
                MOLandusePattern swapped = moPattern.Clone();
                // (0, 0) holds 1 and (2, 0) holds 3, so this swap changes the grid.
                swapped.RandomSwap(new LanduseRaster(0, 0), new LanduseRaster(2, 0));
                Assert.Equal(new[] { swapped.Pattern.Cost, swapped.Pattern.Suit }, swapped.ObjectiveVector);
            }
        }

        [Fact]
        public void Job14_DominatedSet_KeepsMutuallyNonDominatedPatterns()
        {
            using (Grids grids = new Grids())
            {
                LandusePattern pattern = grids.Manager().LoadLandusePattern(grids.InitFile);
                Func<float, float, MOLandusePattern> make = (a, b) =>
                {
                    MOLandusePattern p = new MOLandusePattern(pattern, CostAndSuit);
                    p.ObjectiveVector = new[] { a, b };
                    return p;
                };
                DominatedSet set = new DominatedSet();
                MOLandusePattern first = make(0.5f, 0.5f);
                set.AddElement(first);
                // (0.4, 0.4) is dominated by first and is rejected.
                set.AddElement(make(0.4f, 0.4f));
                Assert.Equal(new[] { first }, set.LstMOPattern);

                MOLandusePattern better = make(0.6f, 0.6f);
                MOLandusePattern apart = make(0.9f, 0.1f);
                // better dominates first and replaces it, while apart is kept because neither of
                // the two dominates the other.
                set.AddElement(better);
                set.AddElement(apart);
                // A copy with better's vector is not added, so equal vectors are expected to count
                // as dominated here.
                set.AddElement(make(0.6f, 0.6f));
                Assert.Equal(new[] { better, apart }, set.LstMOPattern);
            }
        }
    }
}
