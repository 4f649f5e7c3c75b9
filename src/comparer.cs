/*
 * Orders s2maItem objects newest first by negating DateTime.Compare on CreationDate; main passes
 * it to ArrayList.Sort for the date-descending listing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MpqLib;
using MpqLib.Mpq;
using Microsoft.Win32;

namespace s2maFromCache
{
    public class comparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            s2maItem s2maItemX = (s2maItem)x;
            s2maItem s2maItemY = (s2maItem)y;
            return -1*DateTime.Compare(s2maItemX.CreationDate, s2maItemY.CreationDate);
        }
    }
    public enum SortDirection
    {
        Asc,
        Desc
    }    
}
