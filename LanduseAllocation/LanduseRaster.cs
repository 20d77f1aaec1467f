namespace LanduseAllocation
{
    /// <summary>
    /// 栅格单元/one grid cell, located by its row and column.
    /// </summary>
    public class LanduseRaster
    {
        private int row;
        private int col;

        public int Row { get { return row; } set { row = value; } }
        public int Col { get { return col; } set { col = value; } }

        public LanduseRaster()
        { }
        public LanduseRaster(int row, int col)
        {
            this.row = row;
            this.col = col;
        }
    }
}
