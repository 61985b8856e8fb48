/*
 * Holds report view codes in the hundred-million range, for example 101 * 1000 * 1000 + 1 =
 * 101000001.
 */
using System;


namespace MELVABEX.Models
{
    public struct ReportResource
    {
        public const long Index = 101*1000*1000 + 1; 
        public const long Results = 102*1000*1000 + 1; 
        public const long Complex = 103*1000*1000 + 1; 
        public const long Breakdown = 104*1000*1000 + 1;
    }
}
