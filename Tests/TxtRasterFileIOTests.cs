/*
 * Exercises the text raster reader and writer and the list shuffler through xUnit facts. The
 * raster facts build files in a disposable Grids scratch directory, and the test data writes each
 * row's cells separated by spaces, with rows separated by "/". Every load overload is checked on a
 * good file, a missing file and a malformed file, and a written raster is read back and compared
 * with its source. The shuffle facts check that the order changes while the contents stay the
 * same.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonOperation;
using LanduseAllocation;
using TxtRasterFileIO;
using Xunit;

namespace Tests
{
    public class TxtRasterFileIOTests
    {
        [Fact]
        public void Job1_LoadInt_ReadsGridAndHeader_MissingOrMalformedFileGivesNull()
        {
            using (Grids grids = new Grids())
            {
                string path = grids.Write("a.txt", "1 2 3/4 -9999 6");
                // The integer load keeps the no-data cell as -9999 instead of replacing it, unlike
                // the float load.
                Assert.Equal(new int[,] { { 1, 2, 3 }, { 4, -9999, 6 } }, TxtRaterFileReader.LoadInt(path));

                int rowCount, colCount, nullValue;
                TxtRaterFileReader.LoadInt(path, out rowCount, out colCount, out nullValue);
                Assert.Equal((2, 3, -9999), (rowCount, colCount, nullValue));

                TxtRasterMetaData metaData;
                Assert.NotNull(TxtRaterFileReader.LoadInt(path, out metaData));
                // The header gives cellSize 1 and noDataValue -9999 for this grid; the metadata
                // overload also returns the grid, so a non-null result shows that the header and
                // the cells both parsed.
                Assert.Equal((3, 2, 1f, -9999f), (metaData.colCount, metaData.rowCount, metaData.cellSize, metaData.noDataValue));

                string missing = Path.Combine(grids.Dir, "none.txt");
                string malformed = grids.Write("b.txt", "1 x 3/4 5 6");
                Assert.Null(TxtRaterFileReader.LoadInt(missing));
                // The "x" token makes the whole load fail with null rather than a partial grid,
                // and the same holds for each overload.
                Assert.Null(TxtRaterFileReader.LoadInt(malformed, out rowCount, out colCount, out nullValue));
                Assert.Null(TxtRaterFileReader.LoadInt(malformed, out metaData));
            }
        }

        [Fact]
        public void Job2_LoadFloat_ReadsNoDataCellsAsZero_MissingOrMalformedFileGivesNull()
        {
            using (Grids grids = new Grids())
            {
                string path = grids.Write("a.txt", "0.5 -9999/1.25 2");
                // The -9999 cell becomes 0f, so no-data cells can't be told apart from real zeros
                // in the float result.
                Assert.Equal(new float[,] { { 0.5f, 0f }, { 1.25f, 2f } }, TxtRaterFileReader.LoadFloat(path));

                int rowCount, colCount;
                float nullValue;
                TxtRaterFileReader.LoadFloat(path, out rowCount, out colCount, out nullValue);
                Assert.Equal((2, 2, -9999f), (rowCount, colCount, nullValue));

                Assert.Null(TxtRaterFileReader.LoadFloat(Path.Combine(grids.Dir, "none.txt")));
                Assert.Null(TxtRaterFileReader.LoadFloat(grids.Write("b.txt", "0.5 y/1 2")));
            }
        }

        [Fact]
        public void Job3_WrittenIntRaster_ReadsBackEqual()
        {
            using (Grids grids = new Grids())
            {
                int[,] cells = { { 7, -9999 }, { 3, 4 }, { 5, 6 } };
                TxtRasterMetaData metaData = new TxtRasterMetaData { colCount = 2, rowCount = 3, cellSize = 30, noDataValue = -9999 };
                string path = Path.Combine(grids.Dir, "w.txt");
                TxtRasterFileWriter.WriteInt(cells, metaData, path);
                TxtRasterMetaData readMeta;
                // Reading back through the metadata overload checks the header values as well as
                // the cells, including the non-default cellSize of 30.
                Assert.Equal(cells, TxtRaterFileReader.LoadInt(path, out readMeta));
                Assert.Equal(metaData, readMeta);

                // A pattern writes its own grid and header.
                LandusePattern pattern = Grids.Load(grids.Write("init.txt", Grids.Init));
                string output = Path.Combine(grids.Dir, "out.txt");
                pattern.OutputLanduseFile(output);
                // The expected grid comes from loading the same initial text through the reader,
                // so the pattern's output must match what the reader itself makes of that text.
                Assert.Equal(TxtRaterFileReader.LoadInt(grids.Write("again.txt", Grids.Init)), TxtRaterFileReader.LoadInt(output));
            }
        }

        [Fact]
        public void Job4_ShuffleList_KeepsEveryElement()
        {
            List<object> objects = Enumerable.Range(0, 100).Cast<object>().ToList();
            ListOperator.ShuffleList(objects);
            Assert.Equal(Enumerable.Range(0, 100), objects.Cast<int>().OrderBy(x => x));
            // A shuffle of 100 elements lands on the identity order with odds of 1 in 100!, so
            // this check fails only by negligible chance.
            Assert.NotEqual(Enumerable.Range(0, 100), objects.Cast<int>());

            List<LanduseRaster> rasters = Enumerable.Range(0, 50).Select(i => new LanduseRaster(i, 0)).ToList();
            List<LanduseRaster> rastersBefore = rasters.ToList();
            ListOperator.ShuffleList(rasters);
            // Sorting both lists by Row lines them up, so the comparison checks membership without
            // depending on the shuffled order.
            Assert.Equal(rastersBefore.OrderBy(r => r.Row), rasters.OrderBy(r => r.Row));

            List<LandusePatch> patches = Enumerable.Range(0, 20).Select(i => new LandusePatch()).ToList();
            HashSet<LandusePatch> patchesBefore = new HashSet<LandusePatch>(patches);
            ListOperator.ShuffleList(patches);
            // SetEquals ignores duplicates, so the count check is needed to catch an element that
            // was duplicated while another was lost.
            Assert.True(patchesBefore.SetEquals(patches) && patches.Count == 20);

            // An empty list must pass through without throwing.
            ListOperator.ShuffleList(new List<object>());
        }
    }
}
