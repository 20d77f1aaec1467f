/*
 * Runs Program.Main end to end on the sample files with a population of 6 over 3 generations and
 * codes 1 to 3. It then checks each written pattern against the initial grid: cells holding 9 or
 * -9999 must be unchanged and every other cell must hold 1, 2 or 3. A second call with too few
 * arguments must fail and add no files.
 */
using System.IO;
using TxtRasterFileIO;
using Xunit;

namespace Tests
{
    public class ExampleTests
    {
        [Fact]
        public void Job17_Example_RunsSampleAndWritesNonDominatedPatterns()
        {
            using (Grids grids = new Grids())
            {
                string output = Path.Combine(grids.Dir, "out");
                string[] args = { MOCommonTests.Sample("landuse.txt"), output, "6", "3" };
                for (int code = 1; code <= 3; code++)
                {
                    // Appends one code, suitability and cost triple per code, giving 4 + 9 = 13
                    // arguments.
                    args = [.. args, code.ToString(), MOCommonTests.Sample("suit" + code + ".txt"), MOCommonTests.Sample("cost" + code + ".txt")];
                }
                Assert.Equal(0, Example.Program.Main(args));

                int[,] init = TxtRaterFileReader.LoadInt(args[0]);
                string[] files = Directory.GetFiles(output);
                Assert.NotEmpty(files);
                foreach (string file in files)
                {
                    int[,] cells = TxtRaterFileReader.LoadInt(file);
                    for (int i = 0; i < init.GetLength(0); i++)
                    {
                        for (int j = 0; j < init.GetLength(1); j++)
                        {
                            if (init[i, j] == 9 || init[i, j] == -9999)
                            {
                                Assert.Equal(init[i, j], cells[i, j]);
                            }
                            else
                            {
                                Assert.InRange(cells[i, j], 1, 3);
                            }
                        }
                    }
                }

                // Only two arguments reach the usage branch, so the file count checked next must
                // not change.
                Assert.NotEqual(0, Example.Program.Main(new[] { args[0], output }));
                Assert.Equal(files.Length, Directory.GetFiles(output).Length);
            }
        }
    }
}
