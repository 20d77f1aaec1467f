/*
 * Runs one land-use allocation from the command line and writes every non-dominated pattern it
 * finds to a text file. The manager is loaded with the initial grid and then one suitability and
 * cost layer per changeable code, and the antibody population is built from that manager. Each
 * generation reproduces with the clone share, mutates with the mutation share and then marks the
 * non-dominated bodies again, printing their number. After the last generation the marked bodies
 * are written out as pattern_0, pattern_1 and so on, with their scores and areas per code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanduseAllocation;
using NNIALA;

namespace Example
{
    /// <summary>
    /// 示例程序：从文件运行一次完整的用地分配，并输出非支配方案。
    /// </summary>
    public static class Program
    {
        //克隆比例
        private const float ClonePercent = 0.5f;
        //变异比例
        private const float MutatePercent = 0.05f;

        public static int Main(string[] args)
        {
            // Seven arguments are the four fixed ones plus one code, suitability and cost triple;
            // with fewer, usage is printed and 1 returned before anything is loaded or written.
            if (args.Length < 7)
            {
                Console.WriteLine("usage: Example initLanduseFile outputFolder size generations landuseCode suitFile costFile [landuseCode suitFile costFile ...]");
                return 1;
            }
            int size = int.Parse(args[2]);
            int generations = int.Parse(args[3]);

            //加载初始用地和各可变用地的图层
            LanduseManager landuseMgr = new LanduseManager();
            landuseMgr.LoadInitLandusePattern(args[0]);
            // Reads triples from index 4 and skips a trailing incomplete one. With 10 arguments, i
            // = 4 and i = 7 are read and i = 10 stops the loop.
            for (int i = 4; i + 2 < args.Length; i += 3)
            {
                landuseMgr.AddLanduseLayer(args[i + 1], args[i + 2], int.Parse(args[i]));
            }
            // Only printed for comparison, since the population below is built from landuseMgr and
            // not from this pattern.
            LandusePattern initPattern = landuseMgr.LoadLandusePattern(args[0]);
            Console.WriteLine("initial pattern: Suit {0:F4} Comp {1:F4} Cost {2:F4}", initPattern.Suit, initPattern.Comp, initPattern.Cost);

            // This order fixes the ObjectiveVector indexes printed below: 0 suitability, 1
            // compactness, 2 cost.
            List<EnuObjective> lstObject = new List<EnuObjective> { EnuObjective.suitibility, EnuObjective.compactness, EnuObjective.cost };
            AntibodySet antibodySet = new AntibodySet(landuseMgr, size, lstObject);
            for (int gen = 1; gen <= generations; gen++)
            {
                antibodySet.Reproduce(ClonePercent);
                antibodySet.DirectedMutate(MutatePercent);
                antibodySet.DefineDominantSet();
                Console.WriteLine("generation {0}: population {1}, non-dominated {2}", gen, antibodySet.LstAntibody.Count, antibodySet.DominantSize);
            }

            //输出非支配方案
            antibodySet.DefineDominantSet();
            Directory.CreateDirectory(args[1]);
            // Counts written files only, so the names run from pattern_0 without gaps even when
            // dominated bodies are skipped.
            int index = 0;
            foreach (Antibody body in antibodySet.LstAntibody)
            {
                if (!body.IsDominant) continue;
                string fileName = Path.Combine(args[1], "pattern_" + index + ".txt");
                body.Pattern.OutputLanduseFile(fileName);
                string areas = "";
                // Builds a suffix such as " 1:6 2:5 3:5", one code and cell count per changeable
                // code.
                foreach (int luCode in landuseMgr.ChangeableList)
                {
                    areas += " " + luCode + ":" + body.Pattern.CountLanduseArea(luCode);
                }
                Console.WriteLine("{0}: Suit {1:F4} Comp {2:F4} Cost {3:F4}, area{4}", fileName, body.ObjectiveVector[0], body.ObjectiveVector[1], body.ObjectiveVector[2], areas);
                index++;
            }
            return 0;
        }
    }
}
