/*
 * Wraps one land use allocation pattern as a candidate in a multi-objective search, and keeps its
 * objective values both in a vector ordered like the objective list and in a dictionary keyed by
 * objective. The constructor reads these values from the pattern. Mutate swaps pairs of changeable
 * cells and keeps a swap only if the weighted utility does not drop, re-reading the values after
 * each swap. Crossover builds two new candidates cell by cell from two parents. Weights start at
 * zero, so SetWeight must run before utility means anything. Dominance tests, crowding distance
 * and CompareTo serve the population code that ranks candidates.
 */
using LanduseAllocation;
using MOCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NNIALA
{
    /// <summary>
    /// CompareTo orders bodies by CrowdedDist, so sorting a list of bodies puts the smallest
    /// crowding distance first.
    /// </summary>
    public class Antibody:IComparable
    {
        //landuse allocation pattern, stored by raster, including spatial surroundings
        private LandusePattern pattern;

        //目标值 数组
        private float[] objectiveVector;

        //各目标权重系数
        private float[] weights;

        /// <summary>
        /// Setting a new pattern does not recompute ObjectiveVector or DicObjectValues; only the
        /// constructor and Mutate refresh them.
        /// </summary>
        public LandusePattern Pattern 
        {
            get { return pattern; }
            set { pattern = value; }
        }

        //目标向量值  
        public float[] ObjectiveVector 
        {
            get { return objectiveVector; }
            set { objectiveVector = value; }
        }

        //目标个数
        public int ObjCount 
        {
            // Equals the objective list's count, because the constructor sizes the vector from
            // that list.
            get { return objectiveVector.Length; }
        }

        //是否为非支配解 获取设置
        private bool isDominant = false;
        /// <summary>
        /// Starts false, so a freshly built body, such as a crossover child, counts as dominated
        /// until a dominance pass sets it; SelfClone copies this flag.
        /// </summary>
        public bool IsDominant 
        {
            get { return isDominant; }
            set { isDominant = value; }
        }

        //拥挤度 取各目标拥挤度的最小值
        private float crowdedDist = 0;
        /// <summary>
        /// Starts at zero and keeps its last value whenever DefCrowdedDist finds no per-objective
        /// entries, which is the case for dominated bodies after a crowding pass.
        /// </summary>
        public float CrowdedDist 
        {
            get { return crowdedDist; }
            set { crowdedDist = value; }
        }

        //拥挤度 目标集（目标和数值）
        private Dictionary<EnuObjective, float> dicObjCrowdedDist = new Dictionary<EnuObjective, float>();

        //拥挤度 目标集（目标和数值）{属性}
        public Dictionary<EnuObjective, float> DicObjCrowdedDist 
        {
            get { return dicObjCrowdedDist; }
            set { dicObjCrowdedDist = value; }
        }

        /// <summary>
        /// Keyed by objective rather than by position; after construction it always holds
        /// suitability, cost and compactness, even when the objective list names fewer, and the
        /// comparers and weighting read values from here.
        /// </summary>
        public Dictionary<EnuObjective, float> DicObjectValues 
        {
            get { return dicObjectValues; }
            set { dicObjectValues = value; }
        }

        /// <summary>
        /// The objective list is kept by reference and passed on to clones and children; an empty
        /// list gives empty vectors and weights. UpdateObjectiveVector runs last because it needs
        /// the pattern, the list and the sized arrays in place.
        /// </summary>
        public Antibody(LandusePattern pattern, List<EnuObjective> lstObject)
        {
            this.pattern = pattern;
            this.lstObject = lstObject;
            objectiveVector = new float[lstObject.Count];
            weights = new float[lstObject.Count];
            UpdateObjectiveVector();
        }

        //设置weight权重
        public void SetWeight(float weight, EnuObjective objective)
        {
            // Sets every position whose objective matches, so a repeated objective gets the weight
            // at each of its positions; an objective not in the list changes nothing.
            for(int i=0;i<lstObject.Count;i++)
            {
                if(lstObject[i] == objective)
                {
                    weights[i] = weight;
                }
            }
        }

        //更新目标值
        private void UpdateObjectiveVector()
        {
            for(int i =0;i<lstObject.Count;i++)
            {
                // Objectives other than the three handled cases get 0, so two bodies always tie on
                // them in dominance tests.
                switch(lstObject[i])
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
                // The Contains check stops Add from throwing on a key added by an earlier call or
                // by a repeated objective; the indexer writes below then refresh the three known
                // objectives on every call.
                if (!dicObjectValues.Keys.Contains(lstObject[i]))
                {
                    dicObjectValues.Add(lstObject[i], objectiveVector[i]);
                }
            }
            dicObjectValues[EnuObjective.suitibility] = pattern.Suit;
            dicObjectValues[EnuObjective.cost] = pattern.Cost;
            dicObjectValues[EnuObjective.compactness] = pattern.Comp;
        }

        //克隆
        public Antibody SelfClone()
        {
            // The clone gets a cloned pattern and the same objective list, so its values are
            // recomputed, but its weights restart at zero and no crowding data is copied; only
            // IsDominant and the pattern metadata carry over.
            Antibody cloneBody = new Antibody(this.pattern.Clone(), lstObject);
            cloneBody.IsDominant = isDominant;
            //meta data
            cloneBody.Pattern.MetaData = pattern.MetaData;
            return cloneBody;
        }

        //效用函数 加权最小值
        public float UtilityFun()
        {
            return FindWeightedMin(objectiveVector);
        }

        //目标向量除以归一化权重 weight 取最小值
        private float FindWeightedMin(float[] values)
        {
            // Divides each value by its share of the total weight and returns the smallest
            // quotient. Example: weights 1 and 3 give shares 0.25 and 0.75, and values 2 and 3
            // give 8 and 4, so the result is 4. Zero shares are skipped; if all weights are zero,
            // each share is NaN, no comparison succeeds and float.MaxValue is returned.
            float min = float.MaxValue;
            float totalWeight = 0;
            for(int i =0;i < weights.Length;i++)
            {
                totalWeight += weights[i];
            }
            for(int i=0;i<values.Length;i++)
            {
                float wei = weights[i] / totalWeight;
                if (wei != 0 )
                {
                    if(min > values[i] / wei)
                    {
                        min = values[i] / wei;
                    }
                }             
            }

            return min;
        }

        //变异
        public void Mutate(float mutaPercent)
        {
            //effect
            float prevEffect = 0;

            // Truncated product: a total area of 1000 and a percent of 0.05 give 50 swap attempts,
            // and a product under 1 gives none.
            int mutationNumber = (int)(pattern.TotalArea * mutaPercent);

            //mutation for total pattern area * percentage
            for (int i = 0; i < mutationNumber; i++)
            {

                int row, col;

                //先随机取得可以被改变的
                do
                {
                    // Draws cells until one holds a changeable land use; this loop has no other
                    // exit, so the pattern needs at least one such cell.
                    row = rnd.Next(pattern.RowCount);
                    col = rnd.Next(pattern.ColCount);
                    int lu = pattern.GetLanduseAt(row, col);

                    //random working land for variation
                    if (pattern.ChangeableList.Contains(lu))
                    {
                        break;
                    }

                } while (true);

                int toRow, toCol;

                //再将取到的随机可以变异的土地进行互换
                do
                {
                    // The second cell is drawn the same way and may be the same cell as the first,
                    // or hold the same land use.
                    toRow = rnd.Next(pattern.RowCount);
                    toCol = rnd.Next(pattern.ColCount);
                    int lu = pattern.GetLanduseAt(toRow, toCol);

                    //toLu is okay for change.
                    if (pattern.ChangeableList.Contains(lu))
                    {
                        break;
                    }

                } while (true);

                //new landuse allocation change record
                LanduseRaster from = new LanduseRaster(row, col);
                LanduseRaster to = new LanduseRaster(toRow, toCol);

                // Weights stay fixed for the whole call, so the before and after readings of
                // utility are comparable.
                prevEffect = UtilityFun();

                //一对土地的互换 并且更新objectVectory
                pattern.Swap(from, to);
                // The vector must be refreshed after the swap, because UtilityFun reads
                // objectiveVector and not the pattern.
                UpdateObjectiveVector();

                //after swap
                float afterEffect = UtilityFun();

                // A swap that leaves utility equal or higher is kept; only a drop swaps back, and
                // the refresh after that restores the objective values as well.
                float diffEffect = afterEffect - prevEffect;

                //utility comparison
                if (diffEffect < 0)
                {
                    //swap back
                    pattern.Swap(from, to);
                    UpdateObjectiveVector();
                }
            }
        }

        //杂交 和  ref body 进行杂交
        public Antibody[] Crossover(Antibody otherBody)
        {
            // Builds two children on this body's grid. At each cell where this parent's use is
            // changeable, a random symmetric matrix over pairs of changeable uses decides whether
            // the children keep their parents' uses (1) or exchange them (2).
            Antibody[] Childs = new Antibody[2];

            LandusePattern thisPattern = this.pattern;
            LandusePattern otherPattern = otherBody.Pattern;

            //child patterns
            LandusePattern luPattern1 = new LandusePattern();
            luPattern1.CreatePattern(thisPattern.RowCount, thisPattern.ColCount);
            //create
            LandusePattern luPattern2 = new LandusePattern();
            luPattern2.CreatePattern(otherPattern.RowCount, otherPattern.ColCount);

            //lu and encoding 存放工作用地索引
            Dictionary<int, int> dicLuEncoding = new Dictionary<int, int>();
            // Maps each changeable use to its matrix index, so the list order fixes the matrix
            // rows and columns; a use listed twice would make Add throw.
            for(int i=0;i<pattern.ChangeableList.Count;i++)
            {
                //所有可变土地和顺序对应起来
                dicLuEncoding.Add(pattern.ChangeableList[i], i);
            }

            //random exchange mtr
            //workingArea 生成杂交矩阵
            int[,] mtrLayer = new int[pattern.ChangeableList.Count, pattern.ChangeableList.Count];

            //make symetrical matrix
            for(int i=0;i< pattern.ChangeableList.Count;i++)
            {
                // Only the lower triangle is drawn and then mirrored, so pairs (a, b) and (b, a)
                // always share a choice. Next(1, 3) yields 1 or 2, and the diagonal 0 covers cells
                // where both parents hold the same use.
                for(int j=0;j<= i;j++)
                {
                    if(i != j)
                    {
                        mtrLayer[i, j] = rnd.Next(1, 3);
                        mtrLayer[j, i] = mtrLayer[i, j];
                    }
                    else
                    {
                        mtrLayer[i, j] = 0;
                    }
                }
            }

            //row col based crossover
            for(int row = 0;row < pattern.RowCount;row++)
            {
                for(int col = 0;col < pattern.ColCount;col++)
                {
                    //父代 行列坐标上土地属性
                    int thisLu = thisPattern.GetLanduseAt(row, col);
                    int otherLu = otherPattern.GetLanduseAt(row, col);

                    if (pattern.ChangeableList.Contains(thisLu))
                    {
                        // Only this parent's use is tested for changeability, but both uses are
                        // looked up in the encoding, so at such cells the other parent's use must
                        // also be changeable or the lookup throws.
                        if (mtrLayer[dicLuEncoding[thisLu], dicLuEncoding[otherLu]] == 1)
                        {
                            luPattern1.SetLanduseAt(row, col, thisLu);
                            luPattern2.SetLanduseAt(row, col, otherLu);
                        }
                        else if (mtrLayer[dicLuEncoding[thisLu], dicLuEncoding[otherLu]] == 2)
                        {
                            luPattern1.SetLanduseAt(row, col, otherLu);
                            luPattern2.SetLanduseAt(row, col, thisLu);
                        }
                        else
                        {
                            luPattern1.SetLanduseAt(row, col, thisLu);
                            luPattern2.SetLanduseAt(row, col, otherLu);
                        }
                    }
                    else
                    {
                        //not changeable
                        luPattern1.SetLanduseAt(row, col, thisLu);
                        // Fixed cells take this parent's use in both children, so fixed land use
                        // always follows this body.
                        luPattern2.SetLanduseAt(row, col, thisLu);
                    }
                }
            }

            //area set
            luPattern1.SetTotalArea((int)pattern.TotalArea);
            // Both children get this body's total area, layers and metadata, even though the
            // second child's grid was sized from the other parent.
            luPattern2.SetTotalArea((int)pattern.TotalArea);

            //landuse itself will not be updated by parameter passing
            foreach (LanduseLayer lyr in pattern.LstLyr)
            {
                luPattern1.AddLayer(lyr);
                luPattern2.AddLayer(lyr);
            }

            //meta data included
            luPattern1.MetaData = pattern.MetaData;
            luPattern2.MetaData = pattern.MetaData;
            luPattern1.NullValue = pattern.NullValue;
            luPattern2.NullValue = pattern.NullValue;

            // The children go through the constructor, so their objective values are computed now,
            // their weights are zero and IsDominant is false.
            Childs[0] = new Antibody(luPattern1, lstObject);
            Childs[1] = new Antibody(luPattern2, lstObject);

            return Childs;
        }

        //分配后第二遍
        private void DistributeLuIntoChild(LandusePattern newPattern, List<LandusePatch>[,] mtrPatch, Dictionary<int, int> dicLuArea)
        {
            //地类格式转换
            Dictionary<int, int> dicIndex2Lu = new Dictionary<int, int>();
            // Index i stands for the i-th changeable use, matching the row and column order of
            // mtrPatch. dicLuArea needs an entry for every changeable use, and those areas are
            // copied so the caller's dictionary is not changed.
            for(int i=0;i < pattern.ChangeableList.Count;i++)
            {
                dicIndex2Lu.Add(i, pattern.ChangeableList[i]);
            }

            Dictionary<int, int> dicLuArea2 = new Dictionary<int, int>();
            foreach(int index in  dicIndex2Lu.Keys)
            {
                int lu = dicIndex2Lu[index];
                dicLuArea2.Add(lu, dicLuArea[lu]);
            }

            int rowUpper = mtrPatch.GetUpperBound(0);
            int colUpper = mtrPatch.GetUpperBound(1);
            // Shuffling each cell's list makes the first patch taken from it random.
            for (int row= mtrPatch.GetLowerBound(0); row <= rowUpper; row++)
            {
                for(int col=mtrPatch.GetLowerBound(1); col <= colUpper; col++)
                {
                    List<LandusePatch> patches = mtrPatch[row, col];

                    //随机顺序
                    CommonOperation.ListOperator.ShuffleList(patches);
                }
            }

            //分配土地 loop
            bool flagOk = false;

            // Repeats full sweeps over the square patch matrix and exits only once every
            // changeable use reaches its demanded area from LuMgr; cell [row, col] hands its
            // patches to the use of row.
            while(!flagOk)
            {
                //locate
                for (int row = 0; row < pattern.ChangeableList.Count; row++)
                {
                    //正方形
                    for (int col = 0; col < pattern.ChangeableList.Count; col++)
                    {
                        if(mtrPatch[row,col].Count > 0)
                        {
                            // A whole patch is assigned only while the sum stays strictly below
                            // demand. Example: with demand 100 and 90 already assigned, a patch of
                            // 15 goes to the split branch with partialArea 10.
                            LandusePatch firstPatch = mtrPatch[row, col][0];

                            //未超出该地类的需求面积
                            if(dicLuArea2[dicIndex2Lu[row]] + firstPatch.Area < pattern.LuMgr.GetLanduseArea(dicIndex2Lu[row]))
                            {
                                //可以直接被分配土地 修改patch
                                firstPatch.AsignLanduse(newPattern, dicIndex2Lu[row]);
                                dicLuArea2[dicIndex2Lu[row]] += firstPatch.Area;
                            }
                            else
                            {
                                //切割
                                int partialArea = pattern.LuMgr.GetLanduseArea(dicIndex2Lu[row]) - dicLuArea2[dicIndex2Lu[row]];

                                //切割 返回两个 第二个需要放入矩阵
                                LandusePatch[] brokenPatches = firstPatch.BreakIntoTwoPatches(partialArea);
                                // The first piece is assigned and counted. The second piece goes
                                // into both [row, col] and [col, row], keeping the matrix
                                // symmetric so either use can take it later.
                                brokenPatches[0].AsignLanduse(newPattern, dicIndex2Lu[row]);
                                dicLuArea2[dicIndex2Lu[row]] += brokenPatches[0].Area;

                                //剩余部分放回矩阵
                                mtrPatch[row, col].Add(brokenPatches[1]);
                                mtrPatch[col, row].Add(brokenPatches[1]);
                            }

                            //直接移除两个点
                            mtrPatch[row, col].Remove(firstPatch);
                            // The taken patch also leaves the mirror cell, so it cannot be
                            // assigned a second time.
                            mtrPatch[col, row].Remove(firstPatch);
                        }
                    }
                }

                //判断各地类面积是否分配完毕
                flagOk = true;
                // Set back to false if any changeable use is still below its demand after this
                // sweep.
                foreach(int lu in dicLuArea2.Keys)
                {
                    if(dicLuArea2[lu] < pattern.LuMgr.GetLanduseArea(lu))
                    {
                        flagOk = false;
                    }
                }
            }
        }

        //非支配 this 较好 是否this 支配 otherBody
        public bool IsDominate(Antibody otherBody)
        {
            // Starts true and turns false if the other body's value is greater on any objective,
            // so true means this body is greater than or equal to the other on every objective.
            // Equal vectors each return true against the other, which is why the population also
            // tests the reverse. Example: (2,2) against (1,2) gives true; (1,3) against (2,2)
            // gives false.
            bool returnValue = true;

            for(int i=0;i< objectiveVector.Length;i++)
            {
                //目标越小数值越小 意味着方案越好
                if(otherBody.ObjectiveVector[i] > ObjectiveVector[i])
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        //最小目标 作为拥挤度
        public void DefCrowdedDist()
        {
            // Entries 3 and float.MaxValue give 3; with no entries the previous value stays.
            if(dicObjCrowdedDist.Count > 0)
            {
                crowdedDist = dicObjCrowdedDist.Values.Min();
            }
        }

        public MOLandusePattern getMoPattern()
        {
            return new MOLandusePattern(pattern, lstObject);
        }

        public int CompareTo(object obj)
        {
            // Ascending by crowding distance; obj must be an Antibody, or the cast throws.
            return crowdedDist.CompareTo(((Antibody)obj).CrowdedDist);
        }

        //随机数生成器 各实例独立取种
        private Random rnd = new Random();

        /// <summary>
        /// Initialised at the field because C# runs field initialisers before the constructor body,
        /// where UpdateObjectiveVector already writes to it.
        /// </summary>
        private Dictionary<EnuObjective, float> dicObjectValues =  new Dictionary<EnuObjective, float>();
        /// <summary>
        /// Assigned only in the constructor and passed as the same list to every clone and
        /// crossover child made from this body.
        /// </summary>
        protected List<EnuObjective> lstObject;
    }
}
