/*
 * Builds and compares candidate land-use layouts for multi-objective search. EIGSGenerator fills
 * the changeable cells of a copy of the manager's initial pattern greedily by suitability, giving
 * a starting layout for the suitability objective. MOLandusePattern wraps a LandusePattern with a
 * vector of objective scores, which is recomputed after each swap operation, and offers a
 * dominance test and a distance in objective space. DominatedSet keeps an archive of wrapped
 * patterns and uses that dominance test to decide which ones to add and which to drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanduseAllocation;

namespace MOCommon
{
    public class EIGSGenerator
    {
        private LanduseManager landuseMgr;

        public EIGSGenerator(LanduseManager landuseMgr)
        {
            this.landuseMgr = landuseMgr;
        }

        /// <summary>
        /// Only the suitability objective has a generator. Any other value yields null, so callers
        /// must check the result.
        /// </summary>
        public LandusePattern GenerateEIGS(EnuObjective enuObj)
        {
            LandusePattern pattern;

            switch (enuObj)
            {
                case EnuObjective.suitibility:
                    pattern = GenSuitMaxPattern();
                    break;
                default:
                    pattern = null;
                    break;
            }

            return pattern;
        }

        /// <summary>
        /// 适宜性最大的用地图：从适宜性最高的（栅格，用地）对开始，每个栅格只分配一次，每种用地正好满足其面积。
        /// </summary>
        private LandusePattern GenSuitMaxPattern()
        {
            // Cells that the assignment loop never reaches keep the land use they have in this
            // clone of the initial pattern.
            LandusePattern pattern = landuseMgr.InitPattern.Clone();
            List<int> lstLanduse = landuseMgr.ChangeableList;

            //可变栅格与各用地的适宜性
            List<Tuple<float, int, int, int>> lstCandidate = new List<Tuple<float, int, int, int>>();
            // Each changeable cell adds one (suitability, row, column, land-use code) candidate
            // per changeable land use, so R changeable cells and L land uses give R×L entries.
            for (int i = 0; i < pattern.RowCount; i++)
            {
                for (int j = 0; j < pattern.ColCount; j++)
                {
                    if (!landuseMgr.IsChangeableAt(i, j)) continue;
                    foreach (int luCode in lstLanduse)
                    {
                        float suit = landuseMgr.GetLanduseLayer(luCode).GetSuitibilityAt(i, j);
                        lstCandidate.Add(Tuple.Create(suit, i, j, luCode));
                    }
                }
            }
            //从高到低
            lstCandidate.Sort((x, y) => y.Item1.CompareTo(x.Item1));

            // Holds the remaining cell quota per land use, taken from the manager's target areas.
            // totalArea sums these quotas for the pattern's evaluation.
            Dictionary<int, int> dicLeftArea = new Dictionary<int, int>();
            int totalArea = 0;
            foreach (int luCode in lstLanduse)
            {
                dicLeftArea.Add(luCode, landuseMgr.GetLanduseArea(luCode));
                totalArea += dicLeftArea[luCode];
            }
            bool[,] assigned = new bool[pattern.RowCount, pattern.ColCount];
            // Walks the candidates from highest to lowest suitability; ties come in no fixed order
            // because List.Sort is unstable. Example: cell A scores 0.9 for code 1 and 0.8 for
            // code 2, and cell B scores 0.7 for code 1 and 0.6 for code 2, with a quota of one
            // cell each. A takes code 1, A's code-2 candidate is skipped, B's code-1 candidate is
            // skipped because that quota is spent, and B then gets code 2.
            foreach (Tuple<float, int, int, int> candidate in lstCandidate)
            {
                int luCode = candidate.Item4;
                // A cell keeps the first candidate that passes this check. A land use stops
                // receiving cells once its quota reaches zero.
                if (assigned[candidate.Item2, candidate.Item3] || dicLeftArea[luCode] <= 0) continue;
                pattern.SetLanduseAt(candidate.Item2, candidate.Item3, luCode);
                assigned[candidate.Item2, candidate.Item3] = true;
                dicLeftArea[luCode]--;
            }

            //与随机生成相同的评价
            pattern.SetTotalArea(totalArea);
            foreach (int luCode in lstLanduse)
            {
                pattern.AddLayer(landuseMgr.GetLanduseLayer(luCode));
            }
            return pattern;
        }
    }

    public class MOLandusePattern
    {
        protected LandusePattern pattern;
        public LandusePattern Pattern
        {
            get { return pattern; }
            set { pattern = value; }
        }
        private Random rnd = new Random();

        private float[] objectiveVector;
        public float[] ObjectiveVector
        {
            get { return objectiveVector; }
            set { objectiveVector = value; }
        }
        public int ObjCount
        {
            get { return objectiveVector.Length; }
        }

        protected List<EnuObjective> lstObject;

        private Dictionary<EnuObjective, float> dicObjectValues = new Dictionary<EnuObjective, float>();
        public Dictionary<EnuObjective, float> DicObjectValues
        {
            get { return dicObjectValues; }
            set { dicObjectValues = value; }
        }

        /// <summary>
        /// Sizes the objective vector to the objective list and scores the pattern at once, so
        /// ObjectiveVector is filled right after construction. The list is kept by reference.
        /// </summary>
        public MOLandusePattern(LandusePattern pattern, List<EnuObjective> lstObject)
        {
            this.pattern = pattern;
            this.lstObject = lstObject;
            this.objectiveVector = new float[lstObject.Count];
            UpdateObjectiveVector();
        }

        /// <summary>
        /// Recomputes the pattern's goal functions first, then copies the value for each listed
        /// objective into the same index. Objectives not matched in the switch score 0.
        /// </summary>
        protected void UpdateObjectiveVector()
        {
            pattern.UpdateGoalFun();

            for (int i = 0; i < lstObject.Count; i++)
            {
                switch (lstObject[i])
                {
                    case EnuObjective.suitibility:
                        objectiveVector[i] = pattern.Suit;
                        break;
                    case EnuObjective.compactness:
                        objectiveVector[i] = pattern.Comp;
                        break;
                    case EnuObjective.cost:
                        objectiveVector[i] = pattern.Cost;
                        break;
                    default:
                        objectiveVector[i] = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true when no objective of the other pattern is greater than this one's, so equal
        /// vectors return true in both directions. Example: (3,5) against (3,4) gives true, and
        /// against (4,1) gives false. Both vectors are indexed by this pattern's length.
        /// </summary>
        public bool IsDominate(MOLandusePattern otherPattern)
        {
            bool isDominated = true;

            for (int i = 0; i < objectiveVector.Length; i++)
            {
                if (otherPattern.ObjectiveVector[i] > objectiveVector[i])
                {
                    isDominated = false;
                }
            }

            return isDominated;
        }

        public void RandomSwap(LanduseRaster raster1, LanduseRaster raster2)
        {
            pattern.Swap(raster1, raster2);
            UpdateObjectiveVector();
        }

        /// <summary>
        /// Performs (int)(TotalArea × percent) swaps; for example, 200 × 0.05 gives 10. Each swap
        /// uses two cells, each drawn at random until its land use is in ChangeableList, and both
        /// draws may land on the same cell. Objectives are recomputed only once, after all the
        /// swaps.
        /// </summary>
        public void RandomSwapMany(float percent)
        {
            int number = (int)(pattern.TotalArea * percent);
            for (int i = 0; i < number; i++)
            {
                int row1, col1, row2, col2;
                int currLdu;
                do
                {
                    row1 = rnd.Next(pattern.RowCount);
                    col1 = rnd.Next(pattern.ColCount);
                    currLdu = pattern.GetLanduseAt(row1, col1);
                } while (!pattern.ChangeableList.Contains(currLdu));

                do
                {
                    row2 = rnd.Next(pattern.RowCount);
                    col2 = rnd.Next(pattern.ColCount);
                    currLdu = pattern.GetLanduseAt(row2, col2);
                } while (!pattern.ChangeableList.Contains(currLdu));

                LanduseRaster raster1 = new LanduseRaster(row1, col1);
                LanduseRaster raster2 = new LanduseRaster(row2, col2);
                pattern.Swap(raster1, raster2);
            }
            UpdateObjectiveVector();
        }

        /// <summary>
        /// Computes the Euclidean distance between the two objective vectors; for example, (3,4)
        /// and (0,0) are 5 apart.
        /// </summary>
        public float EuclidDistTo(MOLandusePattern otherPattern)
        {
            float dist = 0;
            for (int i = 0; i < objectiveVector.Length; i++)
            {
                dist += (float)Math.Pow((objectiveVector[i] - otherPattern.ObjectiveVector[i]), 2);
            }
            dist = (float)Math.Sqrt(dist);

            return dist;
        }

        /// <summary>
        /// The new object holds a deep clone of the LandusePattern, so swaps on either one leave
        /// the other's layout alone; the objective list is shared.
        /// </summary>
        public MOLandusePattern Clone()
        {
            return new MOLandusePattern(pattern.Clone(), lstObject);
        }
    }

    public class DominatedSet
    {
        List<MOLandusePattern> lstMOPattern = new List<MOLandusePattern>();
        public List<MOLandusePattern> LstMOPattern
        {
            get { return lstMOPattern; }
            set { lstMOPattern = value; }
        }
        private List<EnuObjective> lstObject;

        public int Size
        {
            get { return lstMOPattern.Count; }
        }

        /// <summary>
        /// A new pattern is added only if no stored pattern scores at least as well on every
        /// objective. Stored patterns that the new one covers are removed, but only when they do
        /// not also cover it. Example: with (3,4) stored, adding (3,4) is rejected, adding (5,5)
        /// replaces it, and adding (4,2) keeps both.
        /// </summary>
        public void AddElement(MOLandusePattern moPattern)
        {
            List<MOLandusePattern> lstMO2Delete = new List<MOLandusePattern>();
            bool isRedundant = true;
            for (int i = 0; i < lstMOPattern.Count; i++)
            {
                if (lstMOPattern[i].IsDominate(moPattern))
                {
                    isRedundant = false;
                }
                else if (moPattern.IsDominate(lstMOPattern[i]))
                {
                    lstMO2Delete.Add(lstMOPattern[i]);
                }

            }
            if (isRedundant)
            {
                lstMOPattern.Add(moPattern);
            }

            // Removal waits until after the scan, so the list is not changed while it is being
            // indexed.
            foreach (MOLandusePattern lstMO in lstMO2Delete)
            {
                lstMOPattern.Remove(lstMO);
            }
        }
    }
}
