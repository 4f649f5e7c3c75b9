/*
 * Runs the built program end to end against files laid in the shared Battle.net cache folder.
 * xUnit makes a new instance for each test, so the constructor lays two named archives and one
 * non-archive before every test, and Dispose deletes them afterwards. Each test pipes a scripted
 * answer sequence to standard input and checks standard output, split on a menu prompt, or the
 * copies left under Maps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace s2maFromCache
{
    // Starts the built program as a user does; one class, so the tests that use the cache don't run in parallel.
    public class menuTests : IDisposable
    {
        string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Blizzard Entertainment", "Battle.net", "Cache");
        string older, newer, notArchive;

        public menuTests()
        {
            older = lay("12", "Lost Temple");
            // The pause gives the two archives different creation times. Sorting newest first then
            // puts Metalopolis ahead of Lost Temple, which is the reverse of folder order, where
            // 12 sorts before ab.
            Thread.Sleep(50);
            newer = lay("ab", "Metalopolis");
            // Listings must leave this non-archive out, while menu 3 still prints it and menu 2
            // counts it as empty.
            notArchive = lay("56", null);
        }

        string lay(string folder, string mapName)
        {
            string dir = Path.Combine(cache, folder, "34");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + ".s2ma");
            if (mapName == null)
            {
                File.WriteAllText(path, "not an MPQ archive");
            }
            else
            {
                mpqWriter.write(path, "MapScript.galaxy", getNameTests.mapScript(mapName));
            }
            return path;
        }

        public void Dispose()
        {
            foreach (string path in new[] { older, newer, notArchive })
            {
                File.Delete(path);
            }
        }

        static string run(string input, string folder)
        {
            // The program starts from the test output folder. The working folder decides where
            // menu 2 puts Maps, and closing standard input ends the answers.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "s2maFromCache.dll"));
            start.WorkingDirectory = folder;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                program.StandardInput.Write(input);
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Equal(0, program.ExitCode);
                return output;
            }
        }

        static string shortLocation(string path)
        {
            // Takes 40 characters from the last Cache, so "Cache/12/34/" uses 12 of them and 28 of
            // the 64-character name remain. It then adds ...s2ma and escapes the result for use in
            // a pattern.
            return Regex.Escape(path.Substring(path.LastIndexOf("Cache"), 40) + "...s2ma");
        }

        [Fact]
        public void menu1ListsNamedMapsByFolderThenNewestFirst()
        {
            // The sort prompt is answered with 1, then 2, then the out-of-range 12. Pieces 1 to 3
            // of the split therefore hold folder order, newest first and the rejection.
            string[] runs = run("\n1\n1\n1\n2\n1\n12\n9\n", Path.GetTempPath()).Split("1. Sort by foldernames");

            Assert.Matches("Lost Temple -- Created: .*\n in " + shortLocation(older) + "\n\nMetalopolis -- Created: .*\n in " + shortLocation(newer), runs[1]);
            Assert.Matches("Metalopolis -- Created: .*\n in " + shortLocation(newer) + "\n\nLost Temple -- Created: ", runs[2]);
            Assert.DoesNotContain(shortLocation(notArchive), runs[1] + runs[2]);
            Assert.Contains("Not a valid selection.", runs[3]);
        }

        [Fact]
        public void menu3PrintsShortThenRawLocationsInFolderOrder()
        {
            // Format choices 1 and 2 come first, then an empty answer that is rejected. Here the
            // non-archive is printed, between folders 12 and ab.
            string[] runs = run("3\n1\n3\n2\n3\n\n9\n", Path.GetTempPath()).Split("1. Print formatted location.");

            Assert.Matches(shortLocation(older) + "\n\n" + shortLocation(notArchive) + "\n\n" + shortLocation(newer) + "\n", runs[1]);
            Assert.Contains(older + "\n\n" + notArchive + "\n\n" + newer + "\n", runs[2]);
            Assert.Contains("Not a valid selection.", runs[3]);
        }

        static void assertCopied(string map, string mapName, string folder)
        {
            // The expected name is the map name, then the creation time as the current culture
            // prints it with colons made dots and slashes made spaces, then .sc2map.
            string name = mapName + " " + File.GetCreationTime(map).ToString().Replace(":", ".").Replace("/", " ") + ".sc2map";
            Assert.Equal(File.ReadAllBytes(map), File.ReadAllBytes(Path.Combine(folder, "Maps", name)));
        }

        [Fact]
        public void menu2CopiesNamedMapsToMapsUnderTheCurrentFolder()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string output = run("2\n9\n", folder);

                Assert.Contains("1 was empty, 2 were copied", output);
                string[] copies = Directory.GetFiles(Path.Combine(folder, "Maps"), "*.sc2map");
                Assert.Equal(2, copies.Length);
                assertCopied(older, "Lost Temple", folder);
                assertCopied(newer, "Metalopolis", folder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
