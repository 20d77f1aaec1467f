/*
 * Holds one patch as a list of grid cells, grows it by scanline flood fill, writes one code into
 * all its cells and splits it by count. ScanLineSeedFillDiff gathers the four-way connected cells
 * where the first map holds one code and the second map holds another, marking each in a caller's
 * mask so later fills skip it. Gathered cells are appended to any already held.
 * BreakIntoTwoPatches splits in gathering order, so its first part starts with the seed's row run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanduseAllocation
{
    /// <summary>
    /// 土地图斑类
    /// </summary>
    public class LandusePatch
    {
        //图斑栅格集
        private List<LanduseRaster> lstRast = new List<LanduseRaster>();

        /// <summary>
        /// get Property : 土地图斑面积
        /// </summary>
        public int Area { get { return lstRast.Count; } }
        /// <summary>
        /// 构造函数：直接构建图斑对象
        /// </summary>
        public LandusePatch()
        { }
        /// <summary>
        /// 给土地图斑赋予用地
        /// </summary>
        public void AsignLanduse(LandusePattern pattern, int luCode)
        {
            // Cells are written through SetLanduseAt, so a code equal to the map's no-data value
            // leaves them unchanged.
            foreach (var raster in lstRast)
            {
                pattern.SetLanduseAt(raster, luCode);
            }
        }
        /// <summary>
        /// 向图斑添加栅格
        /// </summary>
        public void AddRaster(LanduseRaster raster)
        {
            lstRast.Add(raster);
        }
        /// <summary>
        /// 扫描线方式获取图斑
        /// </summary>
        public void ScanLineSeedFillDiff(LanduseRaster seed, LandusePattern pattern1, int landuseCode1, LandusePattern pattern2, int landuseCode2, bool[,] mask)
        {
            // Holds one cell for each unvisited run found in the rows next to a filled run; a run
            // is filled in both directions when its cell is popped.
            Stack<LanduseRaster> stack = new Stack<LanduseRaster>();//种子点堆栈
            stack.Push(seed);
            int seedcol; //保存此处的X坐标
            bool spanAbove; //spanAbove标识是否上边
            LanduseRaster ptemp;
            while (stack.Count != 0)
            {
                int temcol = 0;
                int leftcol = 0;
                int rightcol = 0;
                ptemp = stack.Pop();
                seedcol = ptemp.Col;  //种子点的坐标值，贪心算法--直接向右填充
                int seedrow = ptemp.Row;
                int x1 = seedcol;
                // A cell pushed twice is gathered once.
                if (mask[seedrow, seedcol]) continue;
                // The seed is added without the code test, so the caller must pass a cell inside
                // the grid that matches both codes.
                lstRast.Add(ptemp);
                mask[seedrow, seedcol] = true;
                seedcol++;
                // Cells off the grid count as edges, so the run stops at the border.
                while (!IsEdgeWhenFillDiff(new LanduseRaster(seedrow, seedcol), pattern1, landuseCode1, pattern2, landuseCode2))
                {
                    lstRast.Add(new LanduseRaster(seedrow, seedcol));
                    mask[seedrow, seedcol] = true;
                    seedcol++;
                }
                // Example: a seed at column 4 whose row matches from column 2 to 6 gives leftcol 2
                // and rightcol 6.
                rightcol = seedcol - 1;	 //最右边的一个像素位置
                seedcol = x1;--seedcol;	//贪心算法--直接向左边填充
                while (!IsEdgeWhenFillDiff(new LanduseRaster(seedrow, seedcol), pattern1, landuseCode1, pattern2, landuseCode2))
                {
                    lstRast.Add(new LanduseRaster(seedrow, seedcol));
                    mask[seedrow, seedcol] = true;
                    seedcol--;
                }
                leftcol = seedcol + 1;	//最左边的一个像素位置
                seedcol = leftcol;
                // The next row is scanned first, then the previous row, each only from leftcol to
                // rightcol; a row of -1 or rowCount fails the code test at every column, so
                // nothing is pushed and the mask is never read there.
                seedrow++;	//位移active列表，填充点所在的上一行
                while (seedcol <= rightcol)	//循环每一个种子点
                {
                    // spanAbove turns true once the scan has passed at least one matching,
                    // unmasked cell, so one seed is pushed per run.
                    spanAbove = false;
                    //填充掉一行中的所有点，包括中断的部分 
                    while (IsEdgeWhenFillDiff(new LanduseRaster(seedrow, seedcol), pattern1, landuseCode1, pattern2, landuseCode2) == false && !mask[seedrow, seedcol] && seedcol <= rightcol)
                    {
                        if (spanAbove == false) spanAbove = true;
                        seedcol++;
                    }
                    if (spanAbove == true)
                    {
                        // The scan stops past the run, up to rightcol + 1, so the run's last cell
                        // is the one before the stop.
                        stack.Push(new LanduseRaster(seedrow, seedcol - 1));
                    }

                    // Skips non-matching or already masked cells, stopping at rightcol at most.
                    temcol = seedcol;
                    while ((IsEdgeWhenFillDiff(new LanduseRaster(seedrow, seedcol), pattern1, landuseCode1, pattern2, landuseCode2) == true || mask[seedrow, seedcol]) && seedcol < rightcol)
                    { seedcol++; }	//一直达到边界
                    // If the skip did not move, the column steps by one so the loop always
                    // advances; with rightcol 6 and a non-matching cell at column 6, the skip
                    // cannot move and the step to 7 ends the scan.
                    if (seedcol == temcol)
                        seedcol++;
                }
                // Same scan for the row before the popped cell.
                seedcol = leftcol;
                seedrow = ptemp.Row - 1;	//位移active列表，填充点所在的上一行
                while (seedcol <= rightcol)	//循环每一个种子点
                {
                    spanAbove = false;
                    //填充掉一行中的所有点，包括中断的部分 
                    while (IsEdgeWhenFillDiff(new LanduseRaster(seedrow, seedcol), pattern1, landuseCode1, pattern2, landuseCode2) == false && !mask[seedrow, seedcol] && seedcol <= rightcol)
                    {
                        if (spanAbove == false) spanAbove = true;
                        seedcol++;
                    }
                    if (spanAbove == true)
                    {
                        stack.Push(new LanduseRaster(seedrow, seedcol - 1));
                    }
                    temcol = seedcol;
                    while ((IsEdgeWhenFillDiff(new LanduseRaster(seedrow, seedcol), pattern1, landuseCode1, pattern2, landuseCode2) == true || mask[seedrow, seedcol]) && seedcol < rightcol)
                    { seedcol++; }//一直达到边界
                    if (seedcol == temcol)
                        seedcol++;
                }
            }
        }

        /// <summary>
        /// A cell is an edge when it lies outside the first map's grid or either map holds a
        /// different code; the bounds test runs first so out-of-grid cells are never read, which
        /// assumes both maps are the same size.
        /// </summary>
        private bool IsEdgeWhenFillDiff(LanduseRaster raster, LandusePattern pattern1, int landuseCode1,
            LandusePattern pattern2, int landuseCode2)
        {
            if ((pattern1.IsInsied(raster) && pattern1.GetLanduseAt(raster) == landuseCode1) && pattern2.GetLanduseAt(raster) == landuseCode2)
            {
                return false;
            }
            else return true;
        }
        /// <summary>
        /// 将不规则的图斑拆分，依据图斑面积和扫描线方式对图斑进行拆分
        /// </summary>
        public LandusePatch[] BreakIntoTwoPatches(int area)
        {
            // Example: a 10-cell patch split with area 4 gives 4 and 6 cells, the first four in
            // gathering order going to res[0]; an area of 0 or less puts every cell in res[1].
            LandusePatch[] res = new LandusePatch[2];
            res[0] = new LandusePatch();
            res[1] = new LandusePatch();
            // When area is at least the patch size, every cell goes to the first patch.
            for (int i = 0; i < lstRast.Count; i++)
            {
                if (i < area)
                {
                    res[0].AddRaster(lstRast[i]);
                }
                else
                {
                    res[1].AddRaster(lstRast[i]);
                }
            }
            return res;
        }
    }
}
