/*
 * Checks that s2ma.getName reads the map name from the Name line of MapScript.galaxy in an archive
 * built by mpqWriter, and returns an empty string for a file that is not an MPQ archive.
 */
using System.IO;
using Xunit;

namespace s2maFromCache
{
    public class getNameTests
    {
        public static string mapScript(string name)
        {
            // The header of a generated map script, with the name after "// Name:   "; menuTests
            // builds its cache maps from it too.
            return "//" + new string('=', 98) + "\n// \n// Generated Map Script\n// \n// Name:   " + name +
                "\n// Author: Blizzard Entertainment\n// \n//" + new string('=', 98) + "\n\ninclude \"TriggerLibs/NativeLib\"\n";
        }

        [Fact]
        public void readsTheNameLineOfMapScriptAndNothingFromANonArchive()
        {
            string map = Path.GetTempFileName(), notArchive = Path.GetTempFileName();
            try
            {
                mpqWriter.write(map, "MapScript.galaxy", mapScript("Lost Temple"));
                File.WriteAllText(notArchive, "not an MPQ archive");
                Assert.Equal("Lost Temple", new s2ma().getName(map));
                Assert.Equal("", new s2ma().getName(notArchive));
            }
            finally
            {
                File.Delete(map);
                File.Delete(notArchive);
            }
        }
    }
}
