/*
 * Stores one land-use map as a grid of integer codes read from and written to a text raster,
 * together with the layers that score it. Adding a layer recomputes raw sums of suitability, cost
 * and edge count over the cells whose code has a layer, plus best and worst bounds, and
 * UpdateGoalFun scales each sum between its bounds. Swap then keeps the sums current by updating
 * only the affected cells. SetTotalArea should be called before layers are added, since it sets
 * the perimeter bounds the compactness value uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TxtRasterFileIO;

namespace LanduseAllocation
{
    public class LandusePattern
    {
        //图斑信息
        private List<LanduseLayer> lstLyr = new List<LanduseLayer>();
        /// <summary>
        /// Same layers as lstLyr, keyed by code; it decides which cells are counted and which codes
        /// Swap can handle.
        /// </summary>
        private Dictionary<int, LanduseLayer> dicLyr = new Dictionary<int, LanduseLayer>();
        /// <summary>
        /// Indexed [row, col]; cells holding nullValue are no-data.
        /// </summary>
        private int[,] pattern;
        private TxtRasterMetaData metaData;
        private LanduseManager luMgr;
        private int nullValue;
        private int rowCount;
        private int colCount;
        //目标函数值
        private float suit;
        /// <summary>
        /// The total fields are raw sums over counted cells; the min and max fields are sums of
        /// each cell's lowest and highest value across all layers; suit, comp and cost are the
        /// totals scaled between those bounds.
        /// </summary>
        private float totalSuit;
        private float minSuit;
        private float maxSuit;
        private float comp;
        private float totalPerimeter;
        private float totalArea;
        private float minPerimeter;
        private float maxPerimeter;
        private float cost;
        private float totalCost;
        private float minCost;
        private float maxCost;
        /// <summary>
        /// Distinct non-null codes in the order LoadLanduseFile first meets them, row by row.
        /// </summary>
        private List<int> allLanduseList = new List<int>();

        public TxtRasterMetaData MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }
        public LanduseManager LuMgr { get { return luMgr; } set { luMgr = value; } }
        public int NullValue { get { return nullValue; } set { nullValue = value; } }
        public int RowCount { get { return rowCount; } set { rowCount = value; } }
        public int ColCount { get { return colCount; } set { colCount = value; } }
        public float Suit { get { return suit; } set { suit = value; } }
        public float TotalSuit { get { return totalSuit; } }
        public float Comp { get { return comp; } set { comp = value; } }
        public float TotalPerimeter { get { return totalPerimeter; } }
        public float TotalArea { get { return totalArea; } }
        public float Cost { get { return cost; } set { cost = value; } }
        public float TotalCost { get { return totalCost; } }
        public List<LanduseLayer> LstLyr { get { return lstLyr; } set { lstLyr = value; } }
        //属性：可更改用地类型
        public List<int> ChangeableList
        {
            // Codes of the layers added to this map, built into a new list on each call.
            get
            {
                List<int> lst = new List<int>();
                foreach(int luCode in dicLyr.Keys)
                {
                    lst.Add(luCode);
                }
                return lst;
            }
        }
        public List<int> AllLanduseList { get { return allLanduseList; } set { allLanduseList = value; } }
        public void LoadLanduseFile(string fileName)
        {
            // AllLanduseList is appended to without being cleared, so loading a second file adds
            // that file's new codes to the existing list.
            pattern = TxtRaterFileReader.LoadInt(fileName, out metaData);
            rowCount = metaData.rowCount;
            colCount = metaData.colCount;
            nullValue = (int)metaData.noDataValue;
            //添加用地代码
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    if ((pattern[i,j]!=nullValue) && (!AllLanduseList.Contains(pattern[i,j])))
                    {
                        AllLanduseList.Add(pattern[i, j]);
                    }
                }
            }
        }
        public void OutputLanduseFile(string fileName)
        {
            TxtRasterFileWriter.WriteInt(this.pattern, metaData, fileName);
        }
        public void AddLayer(LanduseLayer landuseLyr)
        {
            // Each code may be added only once, since Dictionary.Add throws on a duplicate key.
            lstLyr.Add(landuseLyr);
            int luCode = landuseLyr.LanduseCode;
            dicLyr.Add(luCode, landuseLyr);
            // Each call resets and recomputes every sum over the whole grid, so adding n layers
            // scans the grid n times and the result depends only on the final set of layers.
            totalSuit = 0;
            minSuit = 0;
            maxSuit = 0;
            totalPerimeter = 0;
            totalCost = 0;
            minCost = 0;
            maxCost = 0;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    int luCodeOfRaster = pattern[i, j];
                    // Cells holding no-data or a code without a layer add nothing to the sums or
                    // bounds.
                    if (luCodeOfRaster == nullValue || (!dicLyr.Keys.Contains(luCodeOfRaster))) continue;
                    LanduseLayer theLyr = dicLyr[luCodeOfRaster];
                    totalSuit += theLyr.GetSuitibilityAt(i, j);
                    totalCost += theLyr.GetCostAt(i, j);
                    totalPerimeter += CountEdge(new LanduseRaster(i, j), luCodeOfRaster);
                    //计算最大/最小值
                    float curMinSuit = float.MaxValue, curMaxSuit = float.MinValue, curMinCost = float.MaxValue, curMaxCost = float.MinValue;
                    // Bounds come from all layers, not just the cell's own: a cell with
                    // suitabilities 0.2, 0.9 and 0.5 in three layers adds 0.2 to minSuit and 0.9
                    // to maxSuit.
                    foreach (LanduseLayer lyr in dicLyr.Values)
                    {
                        float curSuit = lyr.GetSuitibilityAt(i, j), curCost = lyr.GetCostAt(i, j);
                        if (curSuit < curMinSuit) curMinSuit = curSuit;
                        if (curSuit > curMaxSuit) curMaxSuit = curSuit;
                        if (curCost < curMinCost) curMinCost = curCost;
                         if (curCost > curMaxCost) curMaxCost = curCost;
                    }
                    minSuit += curMinSuit;
                    maxSuit += curMaxSuit;
                    minCost += curMinCost;
                    maxCost += curMaxCost;
                }
            }
            UpdateGoalFun();
        }
        /// <summary>
        /// Example: totalSuit 30 between minSuit 10 and maxSuit 50 gives suit 0.5. Equal bounds,
        /// including both still at zero, give 0 instead of a division by zero.
        /// </summary>
        public void UpdateGoalFun()
        {
            if (maxSuit != minSuit)
            {
                suit = (totalSuit - minSuit) / (maxSuit - minSuit);
            }
            else suit = 0;
            // Inverted so fewer edges score higher; with total area 100 the bounds are about 35.45
            // and 400, and a perimeter of 200 gives comp about 1 - 164.55/364.55 ≈ 0.549.
            if (maxPerimeter != minPerimeter)
            {
                comp = 1 - (totalPerimeter - minPerimeter) / (maxPerimeter - minPerimeter);
            }
            else comp = 0;
            if (maxCost != minCost)
            {
                cost = (totalCost - minCost) / (maxCost - minCost);
            }
            else cost = 0;
        }

        /// <summary>
        /// deep clone
        /// </summary>
        public LandusePattern Clone()
        {
            // The grid values are copied while the manager and layer objects are shared with the
            // source; the sums are recomputed by AddLayer rather than copied, and AllLanduseList
            // is not carried over.
            LandusePattern res = new LandusePattern();
            res.CreatePattern(rowCount, colCount);
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    res.SetLanduseAt(i, j, this.pattern[i, j]);
                }
            }
            res.RowCount = this.rowCount;
            res.ColCount = this.colCount;
            res.NullValue = this.nullValue;
            res.SetTotalArea((int)this.totalArea);
            foreach (LanduseLayer lyr in this.dicLyr.Values)
            {
                res.AddLayer(lyr);
            }
            res.MetaData = this.MetaData;
            res.LuMgr = this.luMgr;
            return res;
        }
        public void CreatePattern(int rowCount, int colCount)
        {
            pattern = new int[rowCount, colCount];
            this.rowCount = rowCount;
            this.colCount = colCount;
        }
        public void SetLanduseAt(int row, int col, int landuseCode)
        {
            // Writing the no-data value is ignored and the cell keeps its old code.
            if (landuseCode != nullValue)
            {
                pattern[row, col] = landuseCode;
            }
        }
        public void SetLanduseAt(LanduseRaster raster, int landuseCode)
        {
            SetLanduseAt(raster.Row, raster.Col, landuseCode);
        }
        public int GetLanduseAt(int row, int col)
        {
            return pattern[row, col];
        }
        public int GetLanduseAt(LanduseRaster raster)
        {
            return GetLanduseAt(raster.Row, raster.Col);
        }
        /// <summary>
        /// 获取某个栅格的边长
        /// </summary>
        internal float CountEdge(LanduseRaster raster, int landuseCode)
        {
            // Counts the cell's sides that face the grid border or a neighbour whose code differs
            // from landuseCode; the cell's own code is not read, so the result is what it would be
            // if the cell held landuseCode. A corner cell whose two neighbours hold landuseCode
            // gives 2.
            float edgeCount = 0f;
            int nextRow = raster.Row + 1;
            int prevRow = raster.Row - 1;
            int prevCol = raster.Col - 1;
            int nextCol = raster.Col + 1;
            if (nextRow < rowCount)
            {
                if (GetLanduseAt(nextRow, raster.Col) != landuseCode)
                {
                    edgeCount++;
                }
            }
            else
            {
                edgeCount++;
            }
            if (prevRow >= 0)
            {
                if (GetLanduseAt(prevRow, raster.Col) != landuseCode)
                {
                    edgeCount++;
                }
            }
            else
            {
                edgeCount++;
            }
            if (prevCol >= 0)
            {
                if (GetLanduseAt(raster.Row, prevCol) != landuseCode)
                {
                    edgeCount++;
                }
            }
            else
            {
                edgeCount++;
            }
            if (nextCol < colCount)
            {
                if (GetLanduseAt(raster.Row, nextCol) != landuseCode)
                {
                    edgeCount++;
                }
            }
            else
            {
                edgeCount++;
            }
            return edgeCount;
        }
        /// <summary>
        /// 判断某个位置的值是否是NoDataValue
        /// </summary>
        public bool IsNullValueAt(int row, int col)
        {
            bool isNull = true;
            if (pattern[row,col]==nullValue)
            {
                isNull = true;
            }
            else
            {
                isNull = false;
            }
            return isNull;
        }
        /// <summary>
        /// 统计用地面积
        /// </summary>
        public int CountLanduseArea(int landuseCode)
        {
            int area = 0;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    if (pattern[i,j]==landuseCode)
                    {
                        area++;
                    }
                }
            }
            return area;
        }
        public float GetSuitAt(int landuseCode, int row, int col)
        {
            return dicLyr[landuseCode].GetSuitibilityAt(row, col);
        }
        public float GetSuitAt(int landuseCode, LanduseRaster raster)
        {
            return dicLyr[landuseCode].GetSuitibilityAt(raster);
        }
        public float GetCostAt(int landuseCode, int row, int col)
        {
            return dicLyr[landuseCode].GetCostAt(row, col);
        }
        public float GetCostAt(int landuseCode, LanduseRaster raster)
        {
            return dicLyr[landuseCode].GetCostAt(raster);
        }
        /// <summary>
        /// 交换两个栅格的用地
        /// </summary>
        /// <param name="raster1"></param>
        /// <param name="raster2"></param>
        public void Swap(LanduseRaster raster1, LanduseRaster raster2)
        {
            int landuseCode1 = this.GetLanduseAt(raster1);
            int landuseCode2 = this.GetLanduseAt(raster2);
            // Both codes must have layers, or the lookup throws KeyNotFoundException before
            // anything changes.
            LanduseLayer lyr1 = this.dicLyr[landuseCode1];
            LanduseLayer lyr2 = this.dicLyr[landuseCode2];
            //减去交换前的总和
            totalSuit -= lyr1.GetSuitibilityAt(raster1);
            totalSuit -= lyr2.GetSuitibilityAt(raster2);
            totalCost -= lyr1.GetCostAt(raster1);
            totalCost -= lyr2.GetCostAt(raster2);
            // The perimeter update covers only the swapped cells and their neighbours. CountEdge
            // counts border sides too, so 4 minus CountEdge(cell, otherCode) is the number of
            // neighbours holding otherCode, each with one edge facing the cell.
            float edge = CountEdge(raster1, landuseCode1);
            totalPerimeter -= edge;
            edge = CountEdge(raster1, landuseCode2);
            // Example: raster1 holds 1 with neighbours 2, 2, 1 and the border. Before the writes,
            // CountEdge(raster1, 1) is 3 and 4 - CountEdge(raster1, 2) is 2; after them,
            // CountEdge(raster1, 2) is 2 and 4 - CountEdge(raster1, 1) is 1, a net change of -3 -
            // 2 + 2 + 1 = -2.
            totalPerimeter -= (4 - edge);
            edge = CountEdge(raster2, landuseCode2);
            totalPerimeter -= edge;
            edge = CountEdge(raster2, landuseCode1);
            totalPerimeter -= (4 - edge);
            //进行交换
            this.SetLanduseAt(raster1, landuseCode2);
            this.SetLanduseAt(raster2, landuseCode1);
            //加上交换后的总和
            totalSuit += lyr1.GetSuitibilityAt(raster2);
            totalSuit += lyr2.GetSuitibilityAt(raster1);
            totalCost += lyr1.GetCostAt(raster2);
            totalCost += lyr2.GetCostAt(raster1);
            //改变后的边长
            edge = CountEdge(raster1, landuseCode1);
            totalPerimeter += (4 - edge);
            edge = CountEdge(raster1, landuseCode2);
            totalPerimeter += edge;
            edge = CountEdge(raster2, landuseCode2);
            totalPerimeter += (4 - edge);
            edge = CountEdge(raster2, landuseCode1);
            totalPerimeter += edge;
            UpdateGoalFun();
        }
        public float GetGoalFun(float weightOfSuit, float weightOfComp, float weightOfCost)
        {
            // Example: weights 0.5, 0.3 and 0.2 with suit 0.6, comp 0.5 and cost 0.4 give 0.3 +
            // 0.15 - 0.08 = 0.37; cost lowers the score.
            return weightOfSuit * suit + weightOfComp * comp - weightOfCost * cost;
        }
        public void SetTotalArea(int totalArea)
        {
            this.totalArea = totalArea;
            // Upper bound: every cell with all four sides as edges.
            maxPerimeter = totalArea * 4;
            // Lower bound: the circumference of a circle whose area is totalArea, 2√(π·A); for A =
            // 100 this is about 35.45.
            minPerimeter = (float)(2 * Math.PI * Math.Sqrt(totalArea / Math.PI));
        }
        public bool IsInsied(LanduseRaster raster)
        {
            bool isInsied = true;
            if (raster.Row >= rowCount || raster.Row < 0 || raster.Col >= colCount || raster.Col < 0)
            {
                isInsied = false;
            }
            return isInsied;
        }
    }
}
