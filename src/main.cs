/*
 * Runs a console menu loop that reads one-character choices and dispatches to three actions:
 * listing cached maps with their names, copying and renaming the cached files into a Maps folder,
 * or listing cache paths. Each action builds its own s2ma instance, so the actions share no state
 * beyond the files on disk. Choices that are not on the menu fall through the switch silently, and
 * the menu is shown again.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MpqLib;
using MpqLib.Mpq;
using Microsoft.Win32;



namespace s2maFromCache
{
    class main
    {        
        /// <summary>
        /// Shown in the banner line only.
        /// </summary>
        static string version = "r6";
        static void Main(string[] args)
        {
            bool complete = false;
            s2ma ms2ma = new s2ma();

            Console.WriteLine("\t\t<s2ma manager> Version: " + version + "\n");
            Console.WriteLine("Cachefolder path: " + ms2ma.getCachePath());
            Console.WriteLine("Current maps path: " + ms2ma.getCurrentMapDir() + "\n\n");

            // Nothing in the loop sets complete, so the program ends only through option 9's
            // Environment.Exit.
            while (!complete)
            {                
                printMainMenu();
                Console.Write(">: ");
                char input = readChoice();
                switch (input)
                {
                    case '1':
                        printS2maFromCache();                        
                        break;
                    case '2':
                        printRemAndCpyCache();                        
                        break;
                    case '3':
                        printLocations();                        
                        break;
                    case '9':
                        Environment.Exit(0);
                        break;
                }
            }
            Console.ReadLine();
        }

        // A choice is one character; any other line is a choice that isn't offered.
        private static char readChoice()
        {
            string line = Console.ReadLine();
            return line.Length == 1 ? line[0] : ' ';
        }

        private static void printMainMenu()
        {            
            Console.WriteLine("1. Print mapnames and locations from local cachefiles.");            
            Console.WriteLine("2. Rename .s2ma to <mapname>.sc2map and copy to a folder.");
            Console.WriteLine("3. Print locations without opening the maps for mapnames.");
            Console.WriteLine("9. Exit\n");
        }

        private static void printS2maFromCache()
        {
            s2ma ms2ma = new s2ma();

            Console.WriteLine("\n1. Sort by foldernames");
            Console.WriteLine("2. Sort by creation date desc.");
            Console.Write(">: ");
            ArrayList names;
            switch (readChoice())
            {
                // Items come back in getS2maPaths' ordinal path order, so maps are grouped by
                // their cache folder names.
                case '1':
                    foreach (s2maItem item in ms2ma.getNamesFromCache())
                    {
                        Console.WriteLine(
                            item.Mapname+" -- Created: "+ item.CreationDate + "\n"+
                            " in "+ms2ma.getFormattedCachePath(item.Path) + "\n"
                            );
                    }
                    break;
                case '2':
                    names = ms2ma.getNamesFromCache();
                    // The comparer negates the date comparison, so the newest creation date prints
                    // first.
                    names.Sort(new comparer());

                    foreach (s2maItem item in names)
                    {
                        Console.WriteLine(
                            item.Mapname + " -- Created: " + item.CreationDate + "\n" +
                            " in " + ms2ma.getFormattedCachePath(item.Path) + "\n"
                            );
                    }
                    break;
                default:
                    Console.WriteLine("Not a valid selection.\n");
                    break;
            }            
        }

        private static void printLocations()
        {
            // Directory.GetFiles inside getS2maPaths throws when the cache folder does not exist;
            // this catch turns that into a message.
            try
            {
                s2ma ms2ma = new s2ma();
                string[] locations = ms2ma.getS2maPaths();

                // The query just mirrors locations, so its Count equals locations.Length and the
                // loops index locations directly.
                IEnumerable<String> query = from s in locations
                                            select s;

                Console.WriteLine("\n1. Print formatted location.");
                Console.WriteLine("2. Print raw location.");
                Console.Write(">: ");
                switch (readChoice())
                {
                    case '1':
                        // Shortens each path through getFormattedCachePath, which falls back to
                        // the full path when it cannot shorten it.
                        for (int i = 0; i < query.Count(); i++)
                        {
                            Console.WriteLine(ms2ma.getFormattedCachePath(locations[i]) + "\n");
                        }
                        break;
                    case '2':
                        for (int i = 0; i < query.Count(); i++)
                        {
                            Console.WriteLine(locations[i] + "\n");
                        }
                        break;
                    default:
                        Console.WriteLine("Not a valid selection.\n");
                        break;
                }
            }
            catch
            {
                Console.WriteLine("Could not print the locations..\n");
            }
        }

        private static void printRemAndCpyCache()
        {
            s2ma ms2ma = new s2ma();

            Console.WriteLine("\nWriting cache to " + ms2ma.getCurrentMapDir() + "\nWorking...\n\n");
            // The target is the Maps folder under the working directory; copyAndRenameS2ma creates
            // it when it is absent.
            ms2ma.copyAndRenameS2ma(ms2ma.getCurrentMapDir());
            // Printed once copyAndRenameS2ma returns, after its own per-file counts.
            Console.WriteLine("Files successfully copied!\n");            
        }
    }
}
