/*
 * Holds the per-cell suitability and cost grids for one land-use code and scores a layout for that
 * code. Grid size is fixed from the pattern given to the constructor, and each load method drops a
 * file whose size differs. Per-cell getters skip no-data values. The whole-map sums add every cell
 * that holds this code. Compactness scans the layout, counts cell edges through the pattern, and
 * scales the total between two bounds. Until a load method runs, its grid is null and the matching
 * reads return 0.
 */
using System;
using TxtRasterFileIO;

namespace LanduseAllocation
{
    /// <summary>
    /// 用地适宜性图层数据/LanduseLayer
    /// </summary>
    public class LanduseLayer
    {
        //目标用地代码
        private int landuseCode;
        //用地适宜性图层
        private float[,] suitibilityLayer;
        //该图层上空值的数值为
        private float nullValueOfSuit;
        //用地成本
        private float[,] costLayer;
        //该成本图层上空值的数值为
        private float nullValueOfCost;
        //行列数
        private int rowCount;
        private int colCount;

        //属性
        public int LanduseCode { get { return landuseCode; } }
        public int RowCount { get { return rowCount; } }
        public int ColCount { get { return colCount; } }

        //构造函数
        public LanduseLayer(LandusePattern initPattern, int landuseCode)
        {
            this.landuseCode = landuseCode;
            // The size comes from the initial pattern, and both load methods compare each file's
            // size against it.
            rowCount = initPattern.RowCount;
            colCount = initPattern.ColCount;
        }
        public void LoadSuitibilityFile(string fileName)
        {
            int rowCount, colCount;
            float nodata;
            // LoadFloat reports the file's own size and no-data value through out parameters. The
            // locals hide the fields, so the check below compares the file's size with the
            // pattern's size.
            suitibilityLayer = TxtRaterFileReader.LoadFloat(fileName, out rowCount, out colCount, out nodata);
            // On a size mismatch the layer is dropped, so suitability reads as 0 everywhere; the
            // null value is still stored.
            if (rowCount != this.rowCount || colCount != this.colCount)
            {
                suitibilityLayer = null;
            }
            nullValueOfSuit = nodata;
        }
        public void LoadCostLayerFile(string fileName)
        {
            int rowCount, colCount;
            float nodata;
            costLayer = TxtRaterFileReader.LoadFloat(fileName, out rowCount, out colCount, out nodata);
            // This is the same size check as for suitability; a mismatched cost file makes every
            // cost read 0.
            if (rowCount != this.rowCount || colCount != this.colCount)
            {
                costLayer = null;
            }
            nullValueOfCost = nodata;
        }
        /// <summary>
        /// 通用地图计算适宜性
        /// </summary>
        public float CalculateSuitibility(LandusePattern pattern)
        {
            float suitibility = 0;
            if (suitibilityLayer != null)
            {
                for (int i = 0; i < rowCount; i ++ )
                {
                    for (int j = 0; j < colCount; j++)
                    {
                        // Only cells that currently hold this layer's code count. For example,
                        // three such cells with 0.2, 0.5 and 0.9 give 1.6.
                        if (pattern.GetLanduseAt(i,j)==landuseCode)
                        {
                            // The stored value is added as it is; unlike GetSuitibilityAt, no-data
                            // cells are not skipped here.
                            suitibility += suitibilityLayer[i, j];
                        }
                    }
                }
            }
            return suitibility;
        }
        /// <summary>
        /// //获取某个位置的适宜性。
        /// </summary>
        public float GetSuitibilityAt(int row, int col)
        {
            float suit = 0;
            // Both no-data cells and an absent layer read as 0, so they neither add to nor
            // subtract from totals.
            if (suitibilityLayer != null && suitibilityLayer[row, col] != nullValueOfSuit)
            {
                suit = suitibilityLayer[row, col];
            }
            return suit;
        }
        public float GetSuitibilityAt(LanduseRaster raster)
        {
            // Row and Col are not range-checked; once a grid is loaded, an index outside it throws
            // from the array.
            return GetSuitibilityAt(raster.Row, raster.Col);
        }

        /// <summary>
        /// 通用地图计算成本
        /// </summary>
        public float CalculateCost(LandusePattern pattern)
        {
            float cost = 0;
            if (costLayer != null)
            {
                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < colCount; j++)
                    {
                        if (pattern.GetLanduseAt(i, j) == landuseCode)
                        {
                            // As with suitability, the raw cost is added without the no-data check
                            // that GetCostAt makes.
                            cost += costLayer[i, j];
                        }
                    }
                }
            }
            return cost;
        }
        /// <summary>
        /// 获取某个位置的图斑成本
        /// </summary>
        public float GetCostAt(int row, int col)
        {
            float cost = 0;
            if (costLayer != null && costLayer[row, col] != nullValueOfCost)
            {
                cost = costLayer[row, col];
            }
            return cost;
        }
        public float GetCostAt(LanduseRaster raster)
        {
            return GetCostAt(raster.Row, raster.Col);
        }


        /// <summary>
        /// The score is rebuilt by a full scan on each call, separate from any running totals a
        /// pattern keeps.
        /// </summary>
        public float CalculateCompactness(LandusePattern pattern)
        {
            float compactness = 0f;
            float area = 0f;
            float minEdge = 0f;
            float maxEdge = 0f;
            float totalEdge = 0;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    if (pattern.GetLanduseAt(i,j)==landuseCode)
                    {
                        area++;
                        // A fresh raster is built for each cell only to pass its coordinates to
                        // CountEdge.
                        LanduseRaster raster = new LanduseRaster();
                        raster.Row = i;
                        raster.Col = j;
                        // Each cell adds 0 to 4 sides that touch the grid border or a cell with
                        // another code. A lone cell adds 4; two side-by-side cells add 3 each.
                        totalEdge += CountEdge(raster, pattern);
                    }
                }
            }
            // Bounds for this code alone: a circle of equal area and isolated cells. Zero area
            // divides 0 by 0 and gives NaN.
            minEdge = (float)(2 * Math.PI * Math.Sqrt(area / Math.PI));
            maxEdge = 4 * area;
            // A 2x2 block has area 4 and total edge 8, with bounds of about 7.09 and 16. That
            // gives 1 - 0.91/8.91, or about 0.90.
            compactness = 1 - (totalEdge - minEdge) / (maxEdge - minEdge);
            return compactness;
        }
        /// <summary>
        /// 获取某个栅格的边长
        /// </summary>
        public float CountEdge(LanduseRaster raster, LandusePattern pattern)
        {
            // This passes the layer's own code, so a side counts as an edge when the neighbouring
            // cell holds any other code.
            return pattern.CountEdge(raster, landuseCode);
        }
    }
}
