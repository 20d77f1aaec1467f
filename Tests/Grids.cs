using System;
using System.IO;
using System.Text;
using LanduseAllocation;

namespace Tests
{
    /// <summary>
    /// Writes rasters into a temporary folder, and sets up the small problem most tests share.
    /// </summary>
    internal sealed class Grids : IDisposable
    {
        // 4 x 5: codes 1, 2 and 3 changeable (areas 6, 5 and 5), a fixed column of 9, one NODATA cell.
        public const string Init = "1 1 2 2 9/1 1 2 2 9/3 3 3 1 9/3 3 2 1 -9999";

        public readonly string Dir = Directory.CreateTempSubdirectory("landuse").FullName;

        // Written by Manager().
        public string InitFile { get { return Path.Combine(Dir, "init.txt"); } }

        /// <summary>
        /// Rows are separated by '/', cells by a space.
        /// </summary>
        public string Write(string name, string rows)
        {
            string[] lines = rows.Split('/');
            StringBuilder text = new StringBuilder();
            text.Append("ncols         " + lines[0].Split(' ').Length + "\nnrows         " + lines.Length + "\n");
            text.Append("xllcorner     0\nyllcorner     0\ncellsize      1\nNODATA_value  -9999\n");
            foreach (string line in lines)
            {
                text.Append(line + " \n");
            }
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text.ToString());
            return path;
        }

        public string Write(string name, int rowCount, int colCount, Func<int, int, float> cell)
        {
            string[] lines = new string[rowCount];
            for (int i = 0; i < rowCount; i++)
            {
                string[] cells = new string[colCount];
                for (int j = 0; j < colCount; j++)
                {
                    cells[j] = cell(i, j).ToString();
                }
                lines[i] = string.Join(" ", cells);
            }
            return Write(name, string.Join("/", lines));
        }

        public static float Suit(int code, int row, int col)
        {
            return code == 1 ? (5 - col) / 5f : code == 2 ? col / 5f : row / 4f;
        }

        public static float Cost(int code, int row, int col)
        {
            return code == 1 ? row / 4f : code == 2 ? (4 - row) / 4f : (col + 1) / 5f;
        }

        /// <summary>
        /// The manager of the Init grid, with a suitability and a cost layer for codes 1 to 3.
        /// </summary>
        public LanduseManager Manager()
        {
            LanduseManager landuseMgr = new LanduseManager();
            landuseMgr.LoadInitLandusePattern(Write("init.txt", Init));
            for (int code = 1; code <= 3; code++)
            {
                int c = code;
                string suit = Write("suit" + c + ".txt", 4, 5, (i, j) => Suit(c, i, j));
                string cost = Write("cost" + c + ".txt", 4, 5, (i, j) => Cost(c, i, j));
                landuseMgr.AddLanduseLayer(suit, cost, c);
            }
            return landuseMgr;
        }

        public static LandusePattern Load(string path)
        {
            LandusePattern pattern = new LandusePattern();
            pattern.LoadLanduseFile(path);
            return pattern;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
