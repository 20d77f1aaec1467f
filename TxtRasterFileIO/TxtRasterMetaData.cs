/*
 * Holds the six header values of a text raster, in file order.
 */
namespace TxtRasterFileIO
{
    public struct TxtRasterMetaData
    {
        public int colCount;
        public int rowCount;
        public float xllCorner;
        public float yllCorner;
        public float cellSize;
        public float noDataValue;
    }
}
