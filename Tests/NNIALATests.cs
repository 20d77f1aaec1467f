/*
 * Tests the immune algorithm. An Antibody takes its objective values from its pattern and has a
 * weighted utility; directed mutation must never lower that utility, crossover exchanges codes
 * cell by cell, and crowding distance decides sort order. AntibodySet builds a population and, on
 * Reproduce, keeps non-dominated bodies and fills up to Size. It clones bodies in proportion to
 * crowding distance, and it weights objectives by how much they spread across the population.
 * Front and Body give populations with hand-set objective values.
 */
using System.Collections.Generic;
using System.Linq;
using LanduseAllocation;
using NNIALA;
using Xunit;

namespace Tests
{
    public class NNIALATests
    {
        /// <summary>
        /// Objective order gives the vector index: suitability 0, compactness 1, cost 2.
        /// </summary>
        private static readonly List<EnuObjective> AllThree = new List<EnuObjective> { EnuObjective.suitibility, EnuObjective.compactness, EnuObjective.cost };
        private static readonly List<EnuObjective> SuitAndComp = new List<EnuObjective> { EnuObjective.suitibility, EnuObjective.compactness };

        // A body whose objective values are set by the test.
        private static Antibody Body(LanduseManager landuseMgr, float suit, float comp)
        {
            Antibody body = new Antibody(landuseMgr.GenerateRandomPattern(), SuitAndComp);
            // Both the vector and the dictionary are set, so tests on dominance and on utility see
            // the same values.
            body.ObjectiveVector = new[] { suit, comp };
            body.DicObjectValues[EnuObjective.suitibility] = suit;
            body.DicObjectValues[EnuObjective.compactness] = comp;
            return body;
        }

        [Fact]
        public void Job15_Antibody_ObjectivesUtilityMutationCrossoverDominanceCrowdingClone()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = grids.Manager();
                LandusePattern pattern = landuseMgr.LoadLandusePattern(grids.InitFile);
                Antibody body = new Antibody(pattern, AllThree);
                Assert.Equal(new[] { pattern.Suit, pattern.Comp, pattern.Cost }, body.ObjectiveVector);
                // A clone has an equal vector, and equal vectors count as dominating.
                Assert.True(body.IsDominate(body.SelfClone()));

                // Directed mutation keeps only swaps that do not lower the utility.
                body.SetWeight(0.2f, EnuObjective.suitibility);
                body.SetWeight(0.5f, EnuObjective.compactness);
                body.SetWeight(0.3f, EnuObjective.cost);
                float before = body.UtilityFun();
                // The counts checked next are read from pattern, the grid the body was built on,
                // so the mutation is expected to work on that shared grid and keep the 6, 5 and 5
                // areas.
                body.Mutate(3);
                Assert.True(body.UtilityFun() >= before);
                Assert.Equal((6, 5, 5), (pattern.CountLanduseArea(1), pattern.CountLanduseArea(2), pattern.CountLanduseArea(3)));

                // Crossover: fixed cells kept; each changeable cell passes the parents' two codes on.
                Antibody other = new Antibody(landuseMgr.GenerateRandomPattern(), AllThree);
                // At each cell the two children must hold the parents' two codes, in either order.
                Antibody[] children = body.Crossover(other);
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        int[] parents = { pattern.GetLanduseAt(i, j), other.Pattern.GetLanduseAt(i, j) };
                        int[] childCodes = { children[0].Pattern.GetLanduseAt(i, j), children[1].Pattern.GetLanduseAt(i, j) };
                        Assert.Equal(parents.OrderBy(x => x), childCodes.OrderBy(x => x));
                    }
                }
                LanduseAllocationTests.AssertFixedCellsKept(landuseMgr.InitPattern, children[1].Pattern);
                // The NODATA cell at (3, 4) stays NODATA in both children.
                Assert.True(children[0].Pattern.IsNullValueAt(3, 4) && children[1].Pattern.IsNullValueAt(3, 4));
                Assert.Equal(new[] { children[0].Pattern.Suit, children[0].Pattern.Comp, children[0].Pattern.Cost }, children[0].ObjectiveVector);

                // Crowding distance is the smallest per objective; sorting is by it.
                body.DicObjCrowdedDist[EnuObjective.suitibility] = 0.4f;
                body.DicObjCrowdedDist[EnuObjective.cost] = 0.1f;
                // Only suitability and cost were set, and the smaller of 0.4 and 0.1 becomes the
                // body's crowding distance.
                body.DefCrowdedDist();
                Assert.Equal(0.1f, body.CrowdedDist);
                Assert.True(body.CompareTo(other) > 0);
                Antibody clone = body.SelfClone();
                // The clone's grid is a separate copy, so writing 7 into it must leave the body
                // unchanged.
                clone.Pattern.SetLanduseAt(0, 0, 7);
                Assert.NotEqual(7, body.Pattern.GetLanduseAt(0, 0));
            }
        }

        [Fact]
        public void UtilityFun_IsWeightedMinimum_SkippingZeroWeights()
        {
            using (Grids grids = new Grids())
            {
                Antibody body = Body(grids.Manager(), 4, 9);
                body.SetWeight(0.2f, EnuObjective.suitibility);
                body.SetWeight(0.6f, EnuObjective.compactness);
                // Values 4 and 9 under weights 0.2 and 0.6 are expected to give 12.
                Assert.Equal(12f, body.UtilityFun(), 1e-4f);
                body.SetWeight(0f, EnuObjective.compactness);
                // With compactness weighted 0, only suitability counts, and the utility equals its
                // value 4.
                Assert.Equal(4f, body.UtilityFun(), 1e-4f);
            }
        }

        [Fact]
        public void Job16_AntibodySet_EvolvesAPopulationOfNonDominatedBodies()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = grids.Manager();
                AntibodySet antibodySet = new AntibodySet(landuseMgr, 8, AllThree);
                Assert.Equal(8, antibodySet.LstAntibody.Count);
                for (int gen = 0; gen < 3; gen++)
                {
                    // After each call the population stays between 1 and Size and holds only
                    // non-dominated bodies.
                    antibodySet.Reproduce(0.5f);
                    Assert.InRange(antibodySet.LstAntibody.Count, 1, 8);
                    Assert.All(antibodySet.LstAntibody, body => Assert.True(body.IsDominant));
                    antibodySet.DirectedMutate(0.2f);
                }
                Assert.True(antibodySet.RndPickAntibodyDominant().IsDominant);
                Assert.Contains(antibodySet.RndPickAntibody(), antibodySet.LstAntibody);
                antibodySet.LstAntibody.ForEach(body => LanduseAllocationTests.AssertFixedCellsKept(landuseMgr.InitPattern, body.Pattern));

                // A single body left is cloned back up to Size.
                antibodySet.LstAntibody = new List<Antibody> { new Antibody(landuseMgr.LoadLandusePattern(grids.InitFile), AllThree) };
                antibodySet.Reproduce(0.5f);
                Assert.Equal(8, antibodySet.LstAntibody.Count);

                // An objective on which all bodies are equal weighs 0, and the others direct the mutation.
                AntibodySet shared = new AntibodySet(landuseMgr, 0, SuitAndComp);
                Antibody high = Body(landuseMgr, 0.6f, 0.5f);
                shared.LstAntibody = new List<Antibody> { Body(landuseMgr, 0.2f, 0.5f), high };
                // Compactness is 0.5 in both bodies, so it gets weight 0; suitability alone then
                // sets high's utility to its value 0.6.
                shared.DirectedMutate(0);
                Assert.Equal(0.6f, high.UtilityFun());
            }
        }

        // Four bodies on a front of suitability against compactness, and one that they dominate.
        private static AntibodySet Front(Grids grids, out Antibody[] front, out Antibody dominated)
        {
            LanduseManager landuseMgr = grids.Manager();
            // No pair on this front dominates the other; (0.2, 0.2) is dominated by (0.3, 0.6) and
            // by (0.6, 0.3).
            front = new[] { Body(landuseMgr, 0.1f, 0.9f), Body(landuseMgr, 0.3f, 0.6f), Body(landuseMgr, 0.6f, 0.3f), Body(landuseMgr, 0.9f, 0.1f) };
            dominated = Body(landuseMgr, 0.2f, 0.2f);
            AntibodySet antibodySet = new AntibodySet(landuseMgr, 0, SuitAndComp);
            antibodySet.LstAntibody = front.Append(dominated).ToList();
            return antibodySet;
        }

        [Fact]
        public void CalculateCrowdedDist_AndPropotinalClone_FollowTheFront()
        {
            using (Grids grids = new Grids())
            {
                Antibody[] front;
                Antibody dominated;
                AntibodySet antibodySet = Front(grids, out front, out dominated);
                Antibody a = front[0], b = front[1], c = front[2], e = front[3];
                // The expected 0.5 for b is the smaller of its neighbour gaps: 0.6 - 0.1 on
                // suitability and 0.9 - 0.3 on compactness. The ends a and e get 1.
                antibodySet.CalculateCrowdedDist();
                Assert.Equal(4, antibodySet.DominantSize);
                Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, new[] { b, c, a, e }.Select(x => (float)System.Math.Round(x.CrowdedDist, 4)));
                // a, with the larger distance, must come after b, so the list is expected in
                // rising order of crowding distance.
                Assert.True(antibodySet.LstAntibody.IndexOf(a) > antibodySet.LstAntibody.IndexOf(b));

                // 5 bodies at 1.2 make 6 clones, shared by crowding distance 0.5 : 0.5 : 1 : 1.
                antibodySet.PropotinalClone(1.2f);
                Assert.Equal(new[] { 1, 1, 2, 2 }, new[] { b, c, a, e }.Select(x => antibodySet.LstCloneBody.Count(y => SameCells(x.Pattern, y.Pattern))));
                // e has compactness 0.1 and a has 0.9, so the comparer must place e first.
                Assert.True(new IcpObjective(EnuObjective.compactness).Compare(e, a) < 0);
            }
        }

        /// <summary>
        /// A clone is matched to its parent by an identical grid.
        /// </summary>
        private static bool SameCells(LandusePattern x, LandusePattern y)
        {
            for (int i = 0; i < x.RowCount; i++)
            {
                for (int j = 0; j < x.ColCount; j++)
                {
                    if (x.GetLanduseAt(i, j) != y.GetLanduseAt(i, j)) return false;
                }
            }
            return true;
        }

        [Fact]
        public void Reproduce_TrimKeepsTheLeastCrowdedNonDominated_AndCrossesTheClones()
        {
            using (Grids grids = new Grids())
            {
                Antibody[] front;
                Antibody dominated;
                AntibodySet antibodySet = Front(grids, out front, out dominated);
                // Even a large crowding distance does not save a dominated body from the trim.
                dominated.CrowdedDist = 100;
                // With Size 2 and no clones, the two front ends a and e, the ones with distance 1,
                // are the ones expected to stay.
                antibodySet.Size = 2;
                antibodySet.Reproduce(0);
                Assert.Equal(new[] { front[0], front[3] }, antibodySet.LstAntibody.OrderBy(x => x.ObjectiveVector[0]));

                // A dominated body holding a fixed code where the others hold a changeable one
                // cannot be crossed: only the clones of non-dominated bodies are.
                dominated.Pattern.SetLanduseAt(0, 0, 9);
                antibodySet.LstAntibody = front.Append(dominated).ToList();
                antibodySet.Size = 20;
                antibodySet.Reproduce(1);
                Assert.DoesNotContain(dominated, antibodySet.LstAntibody);
            }
        }

        [Fact]
        public void DefineDominantSet_BodiesWithEqualVectorsStayNonDominated()
        {
            using (Grids grids = new Grids())
            {
                LanduseManager landuseMgr = grids.Manager();
                Antibody a = Body(landuseMgr, 0.5f, 0.5f), twin = Body(landuseMgr, 0.5f, 0.5f), worse = Body(landuseMgr, 0.4f, 0.5f);
                AntibodySet antibodySet = new AntibodySet(landuseMgr, 3, SuitAndComp);
                antibodySet.LstAntibody = new List<Antibody> { a, twin, worse };
                antibodySet.DefineDominantSet();
                // a and twin have equal vectors and both stay non-dominated, while worse is
                // dominated by a, giving a count of 2.
                Assert.Equal((2, true, true, false), (antibodySet.DominantSize, a.IsDominant, twin.IsDominant, worse.IsDominant));
            }
        }
    }
}
