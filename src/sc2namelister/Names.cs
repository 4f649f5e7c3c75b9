using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using MpqLib.Mpq;
using System.Collections;

namespace s2maFromCache
{
    class Names
    {
        public ArrayList getNamesFromCache() //gets names (filename + MapScriptTitle)
        {
            try
            {
                string cacheLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); //cachelocation as string
                cacheLocation = cacheLocation + "\\Blizzard Entertainment\\Battle.net"; //adds the rest of the folders

                string[] filesInCache = Directory.GetFiles(cacheLocation, "*.s2ma", SearchOption.AllDirectories);
                ArrayList values = new ArrayList();

                var srcDirs = from string s in filesInCache
                              select s; //stores all paths for .s2ma files

                int size = srcDirs.Count<string>();

                Console.WriteLine((size + " Maps in cache found in " + cacheLocation + "\\cache\\*!\n Processing names..\n\n")); //outputs length of *.s2ma

                for (int i = 0; i < size; i++)
                    values.Add(getName(filesInCache[i])); //adds parsed names 

                return values;
            }
            catch
            {
                return new ArrayList { "Namelister could not find the cachefolder! Is starcraft 2 installed?" };
            }
        }

        public string getName(string filename)
        {
            try
            {               
                using (CArchive anArchive = new CArchive(filename, true)) //load archive
                using (CFileStream aFileStream = new CFileStream(anArchive, "MapScript.galaxy"))
                {
                    try
                    {
                        string Values = ("Size: " + aFileStream.Length); //debug stuff
                        // The title has to lie within these first 300 bytes.
                        Byte[] dataArray = (aFileStream.Read(300)); //reads 300 char of MapScript

                        //now we havbe all the goodies inside a 300 * Byte array
                        UTF8Encoding temp = new UTF8Encoding();
                        Values = (Values + " " + (temp.GetString(dataArray))); //String version of the byte array


                        string pattern = char.ConvertFromUtf32(0x2f);
                        char[] chp = pattern.ToCharArray();
                        // Drops everything through three characters past the end of "me:",
                        // including the "Size:" prefix; with no match IndexOf gives -1 and only
                        // the first five characters go.
                        Values = Values.Remove(0, Values.IndexOf("me:") + 6); //removes all chars from start until after "me:"
                        // Cuts at the first "/"; if none remains, Remove gets -1 and throws, which
                        // the inner catch turns into the error message.
                        Values = Values.Remove(Values.IndexOf(chp[0])); //removes all chars from "/" on

                        // Throws, giving the error message, unless "Cache" occurs with at least 40
                        // characters after it; the last five characters are the ".s2ma" extension.
                        return Values + (" in " + filename.Substring(filename.LastIndexOf("Cache"), 40) + ".." + filename.Substring(filename.Length - 5)); //returns mapscript with path and stuff
                    }
                    catch
                    {
                        return "Cant fetch names out of MapScript.galaxy\n";
                    }

                }


            }
            catch
            {
                // Reached when the archive or MapScript.galaxy cannot be opened.
                return "";          //returns "" if map couldnt get extracted. used when GetNames runs after a cache refresh
            }
        }
    }
}
