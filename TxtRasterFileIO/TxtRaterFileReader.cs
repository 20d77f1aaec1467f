/*
 * Reads a text raster file back into a two-dimensional array. Every loader reads the six header
 * lines in a fixed order and takes each value from character 14 onward. It then allocates rowCount
 * by colCount and parses colCount space-separated tokens from each following line. Any exception,
 * from a missing file to a bad token, is caught and becomes a null result. The short overloads
 * discard the out values, and LoadFloat also maps no-data cells to zero.
 */
using System;
using System.IO;

namespace TxtRasterFileIO
{
    public static class TxtRaterFileReader
    {

        public static int[,] LoadInt(string fileName)
        {
            int rowCount, colCount, nullValue;
            return LoadInt(fileName, out rowCount, out colCount, out nullValue);
        }

        /// <summary>
        /// The out values are set before parsing, so on failure they may hold defaults or values
        /// already parsed. For example, a file that fails on its third data row returns null with
        /// rowCount and colCount already set.
        /// </summary>
        public static int[,] LoadInt(string fileName, out int rowCount, out int colCount, out int nullValue)
        {
            rowCount = 0;
            colCount = 0;
            nullValue = int.MinValue;
            int[,] pattern;
            try
            {
                using StreamReader streamReader = new StreamReader(fileName);
                String colCountLine = streamReader.ReadLine();
				// Substring(14) skips the fixed-width label. A line shorter than 14 characters, or
				// a missing line (null at end of file), throws, and the method returns null.
				String colCountStr = colCountLine.Substring (14);
                colCount = int.Parse(colCountStr);

                String rowCountLine = streamReader.ReadLine();
                String rowCountStr = rowCountLine.Substring(14);
                rowCount = int.Parse(rowCountStr);

                // The corner and cell size lines are read only to advance past them; their values
                // are not parsed here.
                String xCorLine = streamReader.ReadLine();
                String yCorLine = streamReader.ReadLine();
                String cellSizeLine = streamReader.ReadLine();

                // A negative count from the header makes this allocation throw, which also ends in
                // null.
                pattern = new int[rowCount, colCount];

                String noDataLine = streamReader.ReadLine();
                String noDataValStr = noDataLine.Substring(14);
                // The no-data value must be an integer literal here: a header value such as
                // "-9999.0" fails int.Parse and the whole load returns null. Cells equal to it are
                // kept as read.
                nullValue = int.Parse(noDataValStr);
                for (int i = 0; i < rowCount; ++i)
                {
                    string line = streamReader.ReadLine();
                    // Splitting on a single space means a doubled space within the first colCount
                    // tokens yields an empty token that int.Parse rejects. Tokens past colCount,
                    // such as the empty one after the writer's trailing space, are ignored.
                    string[] lineVals = line.Split(' ');
                    for (int j = 0; j < colCount; ++j)
                    {
                        string val = lineVals[j];
                        pattern[i, j] = int.Parse(val);
                    }
                }
            }
            catch (Exception e)
            {
                 return null;
            }
            return pattern;
        }

        /// <summary>
        /// Uses the same parsing as the counts overload but fills a metadata struct, including the
        /// corners and cell size. noDataValue is parsed as an integer and stored in a float field.
        /// </summary>
        public static int[,] LoadInt(string fileName, out TxtRasterMetaData metaData)
        {
            metaData = new TxtRasterMetaData();
            int[,] pattern;
            try
            {
                using StreamReader streamReader = new StreamReader(fileName);
                String colCountLine = streamReader.ReadLine();
				String colCountStr = colCountLine.Substring (14);
                metaData.colCount = int.Parse(colCountStr);

                String rowCountLine = streamReader.ReadLine();
                String rowCountStr = rowCountLine.Substring(14);
                metaData.rowCount = int.Parse(rowCountStr);

                String xCorLine = streamReader.ReadLine();
                String xCorStr = xCorLine.Substring(14);
                metaData.xllCorner = float.Parse(xCorStr);

                String yCorLine = streamReader.ReadLine();
                String yCorStr = yCorLine.Substring(14);
                metaData.yllCorner = float.Parse(yCorStr);

                String cellSizeLine = streamReader.ReadLine();
                String cellSizeStr = cellSizeLine.Substring(14);
                metaData.cellSize = float.Parse(cellSizeStr);

                pattern = new int[metaData.rowCount, metaData.colCount];

                String noDataLine = streamReader.ReadLine();
                String noDataValStr = noDataLine.Substring(14);
                metaData.noDataValue = int.Parse(noDataValStr);

                for (int i = 0; i < metaData.rowCount; ++i)
                {
                    string line = streamReader.ReadLine();
                    string[] lineVals = line.Split(' ');
                    for (int j = 0; j < metaData.colCount; ++j)
                    {
                        string val = lineVals[j];
                        pattern[i, j] = int.Parse(val);
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
            return pattern;
        }


        public static float[,] LoadFloat(string fileName)
        {
            int rowCount, colCount;
            float nullValue;
            return LoadFloat(fileName,out rowCount, out colCount, out nullValue);
        }


        public static float[,] LoadFloat(string fileName,out int rowCount, out int colCount, out float nullValue)
        {
            rowCount = 0;
            colCount = 0;
            nullValue = float.MinValue;
            try
            {
                using StreamReader streamReader = new StreamReader(fileName);
                String colCountLine = streamReader.ReadLine();
                String colCountStr = colCountLine.Substring(14);
                colCount = int.Parse(colCountStr);

                String rowCountLine = streamReader.ReadLine();
                String rowCountStr = rowCountLine.Substring(14);
                rowCount = int.Parse(rowCountStr);

                String xCorLine = streamReader.ReadLine();
                String yCorLine = streamReader.ReadLine();
                String cellSizeLine = streamReader.ReadLine();

                float[,] pattern = new float[rowCount, colCount];

                String noDataLine = streamReader.ReadLine();
                String noDataValStr = noDataLine.Substring(14);
                nullValue = float.Parse(noDataValStr);
                for (int i = 0; i < rowCount; ++i)
                {
                    string line = streamReader.ReadLine();
                    string[] lineVals = line.Split(' ');
                    for (int j = 0; j < colCount; ++j)
                    {
                        string val = lineVals[j];
                        pattern[i, j] = float.Parse(val);
                        // Cells exactly equal to the no-data value become zero: with NODATA -9999,
                        // a token "-9999" is stored as 0.0f, so the caller cannot tell it apart
                        // from a real zero afterwards.
                        if (pattern[i, j] == nullValue)
                        {
                            pattern[i, j] = 0.0f;
                        }
                    }
                }
                return pattern;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
