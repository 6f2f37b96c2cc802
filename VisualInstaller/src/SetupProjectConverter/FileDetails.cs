/*
 * Plain data holder for one file: its type, registration flag, assembly name and two boolean
 * flags.
 */
using System;

namespace SetupProjectConverter
{
    public class FileDetails
    {
        public FileType Type;
        public bool Register;
        public string AsmName;
        public bool IsInGAC;
        public bool IsOTF;
    }
}
