/*
 * Keeps a population of Antibody candidates and drives a generation through two public calls.
 * DirectedMutate first gives every body per-objective weights from the population's value ranges,
 * then lets each body mutate against its weighted utility. Reproduce flags non-dominated bodies
 * and computes crowding distances. It then clones non-dominated bodies in proportion to crowding
 * and crosses each clone with a random non-dominated body. Finally it trims the population back to
 * the non-dominated set, cut by crowding when that set is larger than size. IcpObjective supplies
 * the ascending per-objective order used for weighting and crowding.
 */
using LanduseAllocation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NNIALA
{
    public class AntibodySet
    {
        //当前抗体集
        private List<Antibody> lstAntibody;

        //当前抗体集属性
        public List<Antibody> LstAntibody 
        {
            get { return lstAntibody; }
            set { lstAntibody = value; }
        }

        //克隆体
        private List<Antibody> lstCloneBody;

        //克隆体属性
        public List<Antibody> LstCloneBody 
        {
            get 
            {  
                return lstCloneBody; 
            }
            set 
            { 
                lstCloneBody = value;  
            }
        }

        /// <summary>
        /// The constructor fills the population to this size, PropotinalClone tops the clone count
        /// up towards it, and TrimPopulation cuts non-dominated sets larger than it.
        /// </summary>
        private int size;

        //规模数
        public int Size 
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Holds the count from the latest DefineDominantSet call; adding or removing bodies does
        /// not change it.
        /// </summary>
        private int dominantSize;

        //非支配解个数
        public int DominantSize 
        {
            get 
            { 
                return dominantSize; 
            }
            set 
            { 
                dominantSize = value; 
            }
        }

        //目标列表
        private List<EnuObjective> lstObject;

        private LanduseManager landuseManager;

        //随机数生成器 基于时间
        private Random rnd = new Random((int)DateTime.Now.Ticks);

        //初始化 size 随机分配土地 构成 方案集
        public AntibodySet(LanduseManager landuseManager, int size, List<EnuObjective> lstObject)
        {
            this.landuseManager = landuseManager;
            this.lstObject = lstObject;
            lstAntibody = new List<Antibody>();
            lstCloneBody = new List<Antibody>();
            // Each body starts from its own GenerateRandomPattern result, and all bodies share the
            // objective list.
            for (int i = 0; i < size; i++)
            {
                lstAntibody.Add(new Antibody(landuseManager.GenerateRandomPattern(), lstObject));
            }
            //antibody number = size
            this.size = size;
        }

        //找非支配解
        public void DefineDominantSet()
        {
            // Compares every ordered pair, so cost grows with the square of the population. A body
            // loses its flag when another body passes IsDominate over it but not the reverse,
            // meaning the other is at least as large on every objective and larger on one.
            // Example: (2,3) clears the flag of (2,1). Bodies with equal vectors keep their flags.
            dominantSize = 0;

            //find non-dominated set
            for (int source = 0; source < lstAntibody.Count; source++)
            {
                //init dominant every time update is made.
                lstAntibody[source].IsDominant = true;
                for (int target = 0; target < lstAntibody.Count; target++)
                {
                    if (source != target)
                    {
                        //较好值为支配值，相同的目标值互不支配
                        if (lstAntibody[target].IsDominate(lstAntibody[source]) && !lstAntibody[source].IsDominate(lstAntibody[target]))
                        {
                            //dominant source antibody
                            lstAntibody[source].IsDominant = false;
                        }
                    }
                }

                if(lstAntibody[source].IsDominant)
                {
                    dominantSize++;
                }
            }
        }

        //权重定义
        private void DefineWeights()
        {
            // Each objective sorts lstAntibody in place, so afterwards the list is ordered by the
            // last objective.
            foreach (EnuObjective objective in lstObject)
            {
                //获取最好最差值
                IcpObjective icp = new IcpObjective(objective);

                //从小到大排序 [0]最小 [-1] 最大 数值越小 说明方案越好
                lstAntibody.Sort(icp);

                // This needs a non-empty population. When all values are equal, maxValue equals
                // minValue and every body gets weight 0 on this objective.
                float maxValue = lstAntibody[lstAntibody.Count - 1].DicObjectValues[objective];
                float minValue = lstAntibody[0].DicObjectValues[objective];

                for (int i = 0; i < lstAntibody.Count; i++)
                {
                    float weight = Weight(maxValue, minValue, lstAntibody[i].DicObjectValues[objective]);

                    //权重小 说明目标值更好
                    lstAntibody[i].SetWeight(weight, objective);
                }
            }
        }

        //权重计算
        private float Weight(float maxValue, float minValue, float value)
        {
            // Maps to 0..1 with 0 for the best body: range 2..10 and value 4 gives 0.25; equal
            // bounds give 0 rather than a divide by zero.
            if (maxValue == minValue)
            {
                return 0;
            }
            return (value - minValue) / (maxValue - minValue);
        }

        //定向变异 基于变异百分比
        public void DirectedMutate(float mutaPercent)
        {
            //定义各抗体权重
            DefineWeights();

            // Every body gets its weights before any body mutates, and weights are not recomputed
            // during mutation, so utility is judged against the ranges found at the start of the
            // call.
            foreach (Antibody body in lstAntibody)
            {
                //mutation based on utility list
                body.Mutate(mutaPercent);
            }
        }

        //繁殖 两方案杂交 土地矩阵行列交错修改
        public void Reproduce(float reproPercent)
        {
            //拥挤度获取
            CalculateCrowdedDist();

            //数量的克隆 繁殖
            PropotinalClone(reproPercent);

            //cross for reproduction
            for (int i = 0; i < lstCloneBody.Count; i++)
            {
                //选择非支配方案进行杂交
                Antibody myBody = RndPickAntibodyDominant();
                // Each clone takes part in one crossover.
                Antibody otherBody = lstCloneBody[i];

                // Parents come only from bodies flagged by the crowding pass. Children appended
                // here start with IsDominant false, so they are never picked as parents in this
                // loop. The clones serve only as partners and are not added, so the list grows by
                // twice the clone count before trimming.
                Antibody[] childBodies = myBody.Crossover(otherBody);
                lstAntibody.Add(childBodies[0]);
                lstAntibody.Add(childBodies[1]);
            }

            //trim
            TrimPopulation();
        }

        //剪枝 支配优先 拥挤度补充
        private void TrimPopulation()
        {
            //find non-dominant solutions
            DefineDominantSet();

            // Clearing here means lstCloneBody holds one generation's clones only, between
            // PropotinalClone and this trim.
            lstCloneBody.Clear();

            int index = 0;
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // body into the current slot.
            while (index < lstAntibody.Count)
            {
                //删除非支配集以外的方案
                if (!lstAntibody[index].IsDominant)
                {
                    lstAntibody.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }

            //if dominant size over maximum, re-evaluate crowd distance
            if (dominantSize > size)
            {
                //only dominant rest, the most crowded trimmed first
                CalculateCrowdedDist();

                // The list now holds exactly dominantSize bodies, sorted ascending by crowding, so
                // removing at index 0 drops the most crowded first. Boundary bodies, raised to
                // twice the largest finite crowding, sort to the end and go last. At or below size
                // nothing is cut, and the population can stay smaller than size.
                lstAntibody.Sort();
                while (lstAntibody.Count > size)
                {
                    lstAntibody.RemoveAt(0);
                }
            }
        }

        //计算拥挤度
        public void CalculateCrowdedDist()
        {
            // Flags are refreshed first because only non-dominated bodies receive crowding
            // entries.
            DefineDominantSet();

            //objective value不会改变
            List<Antibody>[] lsts = new List<Antibody>[lstObject.Count];
            // Clearing is needed because the Add calls below throw on an objective left from an
            // earlier pass; dominated bodies stay empty.
            for (int i = 0; i < lstAntibody.Count; i++)
            {
                //清空拥挤度
                lstAntibody[i].DicObjCrowdedDist.Clear();
            }

            for (int objIndex = 0; objIndex < lstObject.Count; objIndex++)
            {
                lsts[objIndex] = new List<Antibody>();

                //依次赋值每种目标
                EnuObjective objective = lstObject[objIndex];
                for (int i = 0; i < lstAntibody.Count; i++)
                {
                    if (lstAntibody[i].IsDominant)
                    {
                        //只选非支配方案
                        lsts[objIndex].Add(lstAntibody[i]);
                    }
                }

                //不同个体对象类别比较 数值大小
                IcpObjective icp = new IcpObjective(objective);
                //comparison method defined
                lsts[objIndex].Sort(icp);

                //拥挤度的赋值 1 2 3 4 拥挤度3=4-2 拥挤度2=3-1 端点拥挤度设置为最大值
                for (int i = 1; i < lsts[objIndex].Count - 1; i++)
                {
                    //add alternative current objective value
                    lsts[objIndex][i].DicObjCrowdedDist.Add(objective, lsts[objIndex][i + 1].DicObjectValues[objective] - lsts[objIndex][i - 1].DicObjectValues[objective]);
                }

                //端点特判
                if (lsts[objIndex].Count > 0)
                {
                    lsts[objIndex][0].DicObjCrowdedDist.Add(objective, float.MaxValue);
                }
                // With a single non-dominated body only index 0 is set, and the Count > 1 check
                // stops that same body from receiving a second Add for this objective.
                if (lsts[objIndex].Count > 1)
                {
                    lsts[objIndex][lsts[objIndex].Count - 1].DicObjCrowdedDist.Add(objective, float.MaxValue);
                }
            }

            //find minimum crowd distance for each member for each objective [0] for non dominant member
            //dictionary contains crowded dist values for each objective=dimension
            for (int i = 0; i < lstAntibody.Count; i++)
            {
                //objective compared
                lstAntibody[i].DefCrowdedDist();
            }

            //按拥挤度排序
            lstAntibody.Sort();

            //max ones are same so try to choose smaller ones
            float maxCrowdedDist = 0;

            // Scans down from the largest crowding for the first finite value; if every value is
            // float.MaxValue, maxCrowdedDist stays 0.
            for (int i = lstAntibody.Count - 1; i >= 0; i--)
            {
                if (lstAntibody[i].CrowdedDist != float.MaxValue)
                {
                    maxCrowdedDist = lstAntibody[i].CrowdedDist;
                    break;
                }
            }

            // A non-dominated body at either end of any objective's ordering gets twice the
            // largest finite crowding, such as 10 when that value is 5. Dominated bodies are
            // skipped before Values.Max reads their empty dictionaries. The list is not re-sorted
            // after this.
            for (int i = lstAntibody.Count - 1; i >= 0; i--)
            {
                if (lstAntibody[i].IsDominant && lstAntibody[i].DicObjCrowdedDist.Values.Max() == float.MaxValue)
                {
                    lstAntibody[i].CrowdedDist = 2 * maxCrowdedDist;
                }
            }
        }

        //按拥挤度比例克隆非支配方案
        public void PropotinalClone(float clonePercent)
        {
            // Example: 20 bodies at 0.5 give 10 clones, but with only 6 bodies and size 10 the
            // count becomes the 4 missing bodies.
            int cloneNumber = (int)(lstAntibody.Count * clonePercent);
            float clonePortion = 0;

            if(lstAntibody.Count < size)
            {
                cloneNumber = size - lstAntibody.Count;
            }

            //calculate total crodewed dist;
            //计算整体拥挤度
            for (int i = 0; i < lstAntibody.Count; i++)
            {
                // Only non-dominated bodies add to the total and receive clones, so each share is
                // a fraction of their combined crowding.
                if (lstAntibody[i].IsDominant)
                {
                    clonePortion += lstAntibody[i].CrowdedDist;
                }
            }

            //accoring to crowdeddist
            for (int i = 0; i < lstAntibody.Count; i++)
            {
                if (lstAntibody[i].IsDominant)
                {
                    // Rounding down means fewer clones than cloneNumber in total. If clonePortion
                    // is zero, every non-dominated body gets an equal share.
                    int myClones = clonePortion > 0 ? (int)(cloneNumber * (lstAntibody[i].CrowdedDist / clonePortion))
                        : cloneNumber / dominantSize;

                    // Example: 10 clones and crowding 4 out of a total of 16 give (int)(10 * 0.25)
                    // = 2 clones. Clones are appended to whatever lstCloneBody already holds.
                    for (int j = 0; j < myClones; j++)
                    {
                        //克隆至lstCloneBody
                        lstCloneBody.Add(lstAntibody[i].SelfClone());
                    }
                }
            }
        }

        //随机选取任意方案
        public Antibody RndPickAntibody()
        {
            // Uniform over the whole list; an empty list throws on the index.
            int index = rnd.Next(lstAntibody.Count);

            return lstAntibody[index];
        }

        //选择非支配值的方案
        public Antibody RndPickAntibodyDominant()
        {
            Antibody antibody = null;

            // Draws until it hits a flagged body, so it returns only if at least one body in the
            // list is flagged non-dominated.
            while (antibody == null)
            {
                int index = rnd.Next(lstAntibody.Count);

                if (lstAntibody[index].IsDominant)
                {
                    antibody = lstAntibody[index];
                }
            }

            return antibody;
        }

        //随机选择被支配方案
        public Antibody RndPickAntibodyNonDominant()
        {
            Antibody antibody = null;

            // Returns only if at least one body in the list is flagged dominated.
            while (antibody == null)
            {
                int index = rnd.Next(lstAntibody.Count);

                if (lstAntibody[index].IsDominant == false)
                {
                    antibody = lstAntibody[index];
                }
            }

            return antibody;
        }

        //方案克隆随机选择
        public Antibody RndPickAntibodyClone()
        {
            Antibody antibody = null;

            // Clones copy IsDominant from their source, and PropotinalClone clones only flagged
            // bodies, so after it every entry qualifies; the clone list must not be empty.
            while (antibody == null)
            {
                int index = rnd.Next(lstCloneBody.Count);

                if (lstCloneBody[index].IsDominant == true)
                {
                    antibody = lstCloneBody[index];
                }
            }

            return antibody;
        }
    }

    //目标值的大小比较
    public class IcpObjective : IComparer<Antibody>
    {
        //目标类型
        private EnuObjective objective;

        //构造
        public IcpObjective(EnuObjective objective)
        {
            this.objective = objective;
        }

        #region IComparer<Antibody> 成员
        //升序比较，数值小的方案靠前
        public int Compare(Antibody x, Antibody y)
        {
            // Ascending, so index 0 holds the smallest value after sorting. The key must exist in
            // DicObjectValues, which holds every objective in the body's list plus the three
            // handled objectives.
            return x.DicObjectValues[objective].CompareTo(y.DicObjectValues[objective]);
        }
        #endregion
    }
}
