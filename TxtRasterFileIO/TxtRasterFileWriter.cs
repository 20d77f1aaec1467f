/*
 * Writes an integer grid as a text raster file: WriteInt opens the file, has WriteMetaData write
 * six header lines, then writes one line of space-separated values per row.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace TxtRasterFileIO
{
    public static class TxtRasterFileWriter
    {
        public static void WriteInt(int[,] pattern, TxtRasterMetaData metaData, string fileName)
        {
            TextWriter streamWriter = new StreamWriter(fileName);
            WriteMetaData(streamWriter, metaData);
            // The loop bounds come from the metadata, not the array, so pattern must be at least
            // rowCount by colCount.
            for (int i = 0; i < metaData.rowCount; ++i)
            {
                StringBuilder str = new StringBuilder();
                for (int j = 0; j < metaData.colCount; ++j)
                {
                    str.Append(pattern[i, j]);
                    str.Append(' ');
                }
                streamWriter.WriteLine(str);
            }
            streamWriter.Close();
        }

        /// <summary>
        /// Each label is padded to 14 characters, e.g. "ncols" plus nine spaces, which matches the
        /// offset the reader skips. The lines are written in the order the reader expects.
        /// </summary>
        private static void WriteMetaData(TextWriter streamWriter, TxtRasterMetaData metaData)
        {
            string colCountMeta = "ncols         " + metaData.colCount;
            streamWriter.WriteLine(colCountMeta);

            string rowCountMeta = "nrows         " + metaData.rowCount;
            streamWriter.WriteLine(rowCountMeta);

            string xllCorMeta = "xllcorner     " + metaData.xllCorner;
            streamWriter.WriteLine(xllCorMeta);

            string yllCorMeta = "yllcorner     " + metaData.yllCorner;
            streamWriter.WriteLine(yllCorMeta);

            string cellSizeMeta = "cellsize      " + metaData.cellSize;
            streamWriter.WriteLine(cellSizeMeta);

            string noDataMeta = "NODATA_value  " + metaData.noDataValue;
            streamWriter.WriteLine(noDataMeta);
        }

    }
}
