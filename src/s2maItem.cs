/*
 * Holds one cached map's file path, the name read from it (empty when reading failed) and its
 * creation time, as public fields.
 */
using System;
using System.IO;
using MpqLib;
using MpqLib.Mpq;
using Microsoft.Win32;


namespace s2maFromCache
{
    class s2maItem
    {
        public string Path;
        public string Mapname;
        public DateTime CreationDate;

        public s2maItem(string Path, string Mapname, DateTime CreationDate)
        {
            this.Path = Path;
            this.Mapname = Mapname;
            this.CreationDate = CreationDate;
        }
    }
}
