/*
 * Holds the land-use layers and area targets for one region and builds land-use maps from them.
 * The initial map must be loaded first, because each new layer is built against it and the area
 * manager reads it when a type is registered. Layers are kept in a list and in a dictionary keyed
 * by land-use code, and adding or removing a layer updates both along with the area manager. Maps
 * from LoadLandusePattern and GenerateRandomPattern get the total area and every layer, so their
 * objective values are computed before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanduseAllocation
{
    /// <summary>
    /// 用地管理类，用于加载，使用图层
    /// </summary>
    public class LanduseManager
    {
		 /// <summary>
		 /// Map loaded by LoadInitLandusePattern; layers are bound to it, IsChangeableAt reads it
		 /// and GenerateRandomPattern clones it.
		 /// </summary>
		 private LandusePattern initPattern;
		public LandusePattern InitPattern
		{
			get
			{
				return initPattern;
			}
		}

		 private Random randomGenerator = new Random((int)DateTime.Now.Ticks);

		 private List<LanduseLayer> lstLanduseLyr = new List<LanduseLayer>();
		 private Dictionary<int, LanduseLayer> dicLanduseLyr = new Dictionary<int, LanduseLayer>();
		 private AreaManager areaManager = new AreaManager();

		public Dictionary<int, LanduseLayer> getDiclanduseLyr
		{
			get
			{
				return dicLanduseLyr;
			}
		}
		

		/// <summary>
		/// Returns null when no layer has been added for the code.
		/// </summary>
		public LanduseLayer GetLanduseLayer(int landuseCode)
		{
			LanduseLayer lyr = null;
			if (dicLanduseLyr.Keys.Contains(landuseCode))
			{
				 lyr = dicLanduseLyr[landuseCode];
			}
			return lyr;
		}
		public int GetLanduseArea(int landuseCode)
		{
			return areaManager.GetLanduseArea(landuseCode);
		}
		//可变用地类型
		public List<int> ChangeableList
		{
			get
			{
				List<int> lst = new List<int>();
				foreach (int luCode in dicLanduseLyr.Keys)
				{
					lst.Add(luCode);
				}
				return lst;
			}
		}
		/// <summary>
		/// 加载初始用地
		/// </summary>
		/// <param name="fileName"></param>
		public void LoadInitLandusePattern(string fileName)
		{
			// Must run before AddLanduseLayer, which passes initPattern to each new layer and to
			// the area manager.
			this.initPattern = new LandusePattern();
			this.initPattern.LoadLanduseFile(fileName);
			this.initPattern.LuMgr = this;
		}
		public LandusePattern LoadLandusePattern(string fileName)
		{
			LandusePattern pattern = new LandusePattern();
			pattern.LoadLanduseFile(fileName);
			pattern.LuMgr = this;
			// This must come before the AddLayer calls; SetTotalArea changes the perimeter bounds
			// but does not recompute the scores, which AddLayer does.
			pattern.SetTotalArea(areaManager.TotalArea);
			foreach (LanduseLayer lyr in lstLanduseLyr)
			{
				 pattern.AddLayer(lyr);
			}
			return pattern;
		}
		/// <summary>
		/// 加载用地适宜性文件和成本文件，并且加到用地列表和图层列表中。
		/// </summary>
		/// <param name="suitLyrPath">用地适宜性图层文件路径</param>
		/// <param name="costLyrPath">用地成本图层文件路径</param>
		public void AddLanduseLayer(string suitLyrPath, string costLyrPath, int landuseCode)
		{
			if (!dicLanduseLyr.ContainsKey(landuseCode))
			{
				 LanduseLayer landuseLyr = new LanduseLayer(initPattern, landuseCode);
				landuseLyr.LoadCostLayerFile(costLyrPath);
				landuseLyr.LoadSuitibilityFile(suitLyrPath);
				lstLanduseLyr.Add(landuseLyr);
				dicLanduseLyr.Add(landuseCode, landuseLyr);
				areaManager.AddLanduseType(landuseCode, initPattern);
			}
		}
		/// <summary>
		/// 加载用地适宜型文件，同时用地成本也是该文件，也需要加到用地列表和图层列表中。
		/// </summary>
		/// <param name="suitLyrPath">用地适宜性图层路径</param>
		/// <param name="landuseCode">用地代码</param>
		public void AddLanduseLayer(string suitLyrPath, int landuseCode)
		{

			if (!dicLanduseLyr.ContainsKey(landuseCode))
			{
				 LanduseLayer landuseLyr = new LanduseLayer(initPattern, landuseCode);
				landuseLyr.LoadCostLayerFile(suitLyrPath);
				landuseLyr.LoadSuitibilityFile(suitLyrPath);
				lstLanduseLyr.Add(landuseLyr);
				dicLanduseLyr.Add(landuseCode, landuseLyr);
				areaManager.AddLanduseType(landuseCode, initPattern);
			}
		}
		public void RemoveLanduseLayer(int landuseCode)
		{
			// The indexer throws KeyNotFoundException when the code has no layer, before either
			// collection changes.
			LanduseLayer theLyr = dicLanduseLyr[landuseCode];
			lstLanduseLyr.Remove(theLyr);
			dicLanduseLyr.Remove(landuseCode);
			areaManager.RemoveLanduseType(landuseCode);
		}
		/// <summary>
		/// 随机生成一张用地图
		/// </summary>
		public LandusePattern GenerateRandomPattern()
		{
			//获取Pattern
			LandusePattern res = initPattern.Clone();
			//用二维表来存已有各种类型的用地不足的数目
			Dictionary<int, int> dicLandArea = new Dictionary<int, int>();
			int total_area = areaManager.TotalArea;
			// dicLandArea starts as the target cell count per code and is counted down as cells
			// are assigned.
			foreach (int luCode in dicLanduseLyr.Keys)
			{
				dicLandArea.Add(luCode, areaManager.GetLanduseArea(luCode));
			}
			//第一次遍历：按比例填充可变区域（几乎都变成了第一块图斑，这块放在第二次遍历中进行）
			for (int i = 0; i < res.RowCount; i++)
			{
				// First pass: a cell that is changeable in the initial map keeps its code while
				// that code still has quota; otherwise it gets a random code that still has some.
				for (int j = 0; j < res.ColCount; j++)
				{
					if (!this.IsChangeableAt(i, j)) continue;
					int theLandCode = res.GetLanduseAt(i, j);
					if (dicLandArea[theLandCode] > 0)
					{
						dicLandArea[theLandCode]--;
					}
					else
					{
						int theLandLyrCode;
						// Draws cover every integer between the smallest and largest code and
						// repeat until one is registered with a nonzero count; for codes 1, 3 and
						// 7, a draw of 2, 4, 5 or 6 is rejected.
						int maxLuCode = dicLandArea.Keys.Max();
						int minLuCode = dicLandArea.Keys.Min();
						do
						{
							theLandLyrCode = randomGenerator.Next(minLuCode, maxLuCode + 1);
						} while (!(dicLandArea.Keys.Contains(theLandLyrCode) && dicLandArea[theLandLyrCode] != 0));//直到可以有这样此时的用地
						res.SetLanduseAt(i, j, theLandLyrCode);
						dicLandArea[theLandLyrCode]--;
					}
				}
			}
			//调整面积
			res.SetTotalArea(total_area);
			//更新用地图
			foreach (LanduseLayer lyr in dicLanduseLyr.Values)
			{
				 // Adding the layers after SetTotalArea gives the map its sums and objective
				 // values before the swaps, which Swap then updates step by step.
				 res.AddLayer(lyr);
			}
			//第二次遍历，交换两个可变用地位置。
			int swap_count = res.RowCount * res.ColCount;
			// Second pass: rows times columns random swaps, e.g. 2,500 on a 50 by 50 grid; a swap
			// keeps each code's cell count, so the quotas from the first pass still hold.
			for (int loop = 0; loop < swap_count; loop++)
			{
				//随机找到一个可变用地的位置
				int i, j;
				int landuseCode;
				// Cells are picked by their current code in res, which must have a layer there
				// because Swap looks both codes up; this test can differ from IsChangeableAt,
				// which reads the initial map.
				do
				{
					i = randomGenerator.Next(res.RowCount);
					j = randomGenerator.Next(res.ColCount);
					landuseCode = res.GetLanduseAt(i, j);
				}
				while (!res.ChangeableList.Contains(landuseCode));
				//随机找到另外一个可变用地
				int q, r;
				do
				{
					q = randomGenerator.Next(res.RowCount);
					r = randomGenerator.Next(res.ColCount);
					landuseCode = res.GetLanduseAt(q, r);
				}
				while (!res.ChangeableList.Contains(landuseCode));
				LanduseRaster raster1 = new LanduseRaster(i, j);
				LanduseRaster raster2 = new LanduseRaster(q, r);
				//交换
				res.Swap(raster1, raster2);
			}
			return res;
		}
		public void ResetLanduseArea(int landuseCode, int newArea)
		{
			areaManager.ResetArea(landuseCode, newArea);
		}
		/// <summary>
		/// Judged by the code in the initial map, not in any derived map, so a cell's changeability
		/// never varies between maps.
		/// </summary>
		public bool IsChangeableAt(int row, int col)
		{
			bool isChangeable;
			int landuseCode = this.initPattern.GetLanduseAt(row, col);
			if (areaManager.ChangeableLanduseLst.Contains(landuseCode))
			{
				isChangeable = true;
			}
			else
			{
				isChangeable = false;
			}
			return isChangeable;
		}
		public bool IsChangeableAt(LanduseRaster raster)
		{
			return IsChangeableAt(raster.Row, raster.Col);
		}
		public void ResetLanduseArea(Dictionary<int, int> dicLanduseArea)
		{
			areaManager.ResetArea(dicLanduseArea);
		}
    }
}
