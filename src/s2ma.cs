/*
 * Finds cached .s2ma map archives under the Blizzard Entertainment\Battle.net folder in common
 * application data. For each file it reads the map name from the MapScript.galaxy entry through
 * MpqLib. It then either returns the maps as s2maItem lists or copies them into the Maps folder,
 * named after the map and its creation time. getS2maPaths supplies the paths, getName is called
 * per path by the item builders, and copyAndRenameS2ma consumes getS2maItems. The class holds no
 * fields, so every call rescans the disk and reopens the archives.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MpqLib;
using MpqLib.Mpq;
using Microsoft.Win32;

namespace s2maFromCache
{
    class s2ma
    {
        /// <summary>
        /// Copies go to getCurrentMapDir(), which main also passes as directory.
        /// </summary>
        public void copyAndRenameS2ma(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            int emptyCount = 0, copyCount = 0;

            ArrayList items = getS2maItems();
            getS2maItems(getCurrentMapDir());

            Console.WriteLine(items.Count + " .s2ma files found in " + getCachePath() + "* \n Processing files..\n");

            foreach (s2maItem item in items)
            {
                // getName returns an empty string whenever reading fails, so such maps are counted
                // as empty rather than copied.
                if (item.Mapname.Length != 0)
                {
                    // The name is built as Mapname, a space, and the culture-formatted creation
                    // time with colons turned into dots; toFileName then blanks any remaining
                    // invalid characters. Overwrite is on, so a map with the same name and time
                    // replaces the earlier copy.
                    File.Copy(item.Path, getCurrentMapDir() + toFileName(item.Mapname + " " + item.CreationDate.ToString().Replace(":", ".")) + ".sc2map", true);
                    copyCount++;
                }
                else
                {
                    emptyCount++;
                }
            }
            Console.WriteLine("Out of " + items.Count + " .s2ma files found in the cache, " + emptyCount + " was empty, " + copyCount + " were copied and renamed." +
                " What happened to the other " + (items.Count - emptyCount - copyCount) + " files?");
        }

        /// <summary>
        /// Keeps the length and replaces each character found in Path.GetInvalidFileNameChars with
        /// a space; for example, where ':' is invalid, "a:b" becomes "a b".
        /// </summary>
        private static string toFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? ' ' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Equivalent to array.Length.
        /// </summary>
        private int getCount(string[] array)
        {
            IEnumerable<String> query = from s in array
                                        select s;

            return query.Count();
        }

        /// <summary>
        /// Scans the whole cache tree recursively. An exception from getName or GetCreationTime
        /// skips only that path, but a file whose name cannot be read is still kept, with an empty
        /// Mapname.
        /// </summary>
        public ArrayList getS2maItems()
        {            
            int count = 0;
            string[] locations;
            ArrayList itemList = new ArrayList();            
            locations = getS2maPaths();            
            count = getCount(locations);
            for (int i = 0; i < count; i++)
            {

                try
                {
                    if (File.Exists(locations[i]))
                    {
                        itemList.Add(new s2maItem(locations[i], getName(locations[i]), Directory.GetCreationTime(locations[i])));
                    }
                }
                catch { }
            }
            return itemList;
        }

        /// <summary>
        /// Same as the parameterless overload, but it lists only the top level of directory and
        /// does not sort the paths.
        /// </summary>
        public ArrayList getS2maItems(string directory)
        {
            int count = 0;
            string[] locations;
            ArrayList itemList = new ArrayList();
            locations = getS2maPaths(directory);            
            count = getCount(locations);
            for (int i = 0; i < count; i++)
            {
                try
                {


                    if (File.Exists(locations[i]))
                    {
                        itemList.Add(new s2maItem(locations[i], getName(locations[i]), Directory.GetCreationTime(locations[i])));
                    }
                }
                catch { }
            }
            return itemList;
        }

        /// <summary>
        /// Keeps only maps with a non-empty name. The first exception ends the scan and returns the
        /// items collected so far.
        /// </summary>
        public ArrayList getNamesFromCache()
        {
            int count = 0;
            string[] locations = getS2maPaths();
            ArrayList itemList = new ArrayList();

            IEnumerable<String> query = from s in locations
                                        select s;

            count = query.Count();
            try
            {
                Console.WriteLine(count + " Maps found in the cache folder: " + getCachePath() + "* \n Processing names..\n\n");
            }
            catch
            {
                // On this path the list holds one message string instead of s2maItem objects.
                return new ArrayList { "Could not open the s2ma files for mapnames using MpqLib, some change in internal s2ma structure?" };
            }
            for (int i = 0; i < count; i++)
            {

                try
                {
                    // For each kept path getName runs twice, so its archive is opened twice.
                    if (getName(locations[i]).Equals("") == false)
                    {
                        itemList.Add(new s2maItem(locations[i], getName(locations[i]), Directory.GetCreationTime(locations[i])));
                    }
                }
                catch
                {
                    return itemList;
                }
            }
            return itemList;
        }

        public string getFormattedCachePath(string cachePath)
        {
            try
            {
                // Takes the 40 characters starting at the last "Cache", then "..", then the last
                // five characters, which for cache paths is ".s2ma". If "Cache" is absent or fewer
                // than 40 characters follow it, Substring throws and the whole path is returned.
                return cachePath.Substring(cachePath.LastIndexOf("Cache"), 40) + ".." + cachePath.Substring(cachePath.Length - 5);
            }
            catch { return cachePath; }            
        }

        /// <summary>
        /// Any failure in opening the archive, reading the entry or parsing the text yields an
        /// empty string.
        /// </summary>
        public string getName(string filename)
        {
            try
            {
                using (CArchive s2map = new CArchive(filename, true))
                {
                    using (CFileStream fileStream = new CFileStream(s2map, "MapScript.galaxy"))
                    {
                        string str;

                        // Only the first 300 bytes are read, so the name must appear near the
                        // start of the script.
                        byte[] bytearray = fileStream.Read(300);
                        UTF8Encoding utf8 = new UTF8Encoding();
                        str = utf8.GetString(bytearray);
                        char[] Remove = Char.ConvertFromUtf32(47).ToCharArray();

                        // Drops everything up to the marker and six characters past it. For
                        // example, a marker at index 10 removes 16 characters: the three marker
                        // characters and the three that follow. If the marker is missing, IndexOf
                        // gives -1 and only the first five characters go.
                        str = str.Remove(0, str.IndexOf("me:") + 6);
                        // Truncates at the first occurrence of that character; if it is absent,
                        // Remove(-1) throws and the catch returns "".
                        str = str.Remove(str.IndexOf(Remove[0]));
                        str = str.Replace(":", " ");

                        return str.Trim();
                    }
                }
            }
            catch
            {
                return "";
            }

        }

        public string getCachePath()
        {
            string cache = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            cache = Path.Combine(cache, "Blizzard Entertainment", "Battle.net");
            return cache;
        }

        public string[] getS2maPaths()
        {
            // Recursive search; the ordinal sort makes the order depend on the folder names, not
            // on the culture.
            string[] dirs = Directory.GetFiles(getCachePath(), "*.s2ma", SearchOption.AllDirectories);
            Array.Sort(dirs, StringComparer.Ordinal);
            return dirs;
        }

        public string[] getS2maPaths(string directory)
        {
            string[] dirs = Directory.GetFiles(directory, "*.s2ma");
            return dirs;
        }

        public string getCurrentMapDir()
        {
            // The trailing separator lets copyAndRenameS2ma append the file name by plain
            // concatenation.
            return Path.Combine(Environment.CurrentDirectory, "Maps") + Path.DirectorySeparatorChar;
        }
    }
}
