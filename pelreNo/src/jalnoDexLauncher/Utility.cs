/*
 * Static helpers that hash file contents and compare dot-separated version numbers, either field
 * by field or as parsed major.minor.build triples.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;

namespace jalnoDexLauncher
{
    static class Utility
    {
        /// <summary>
        /// Reads the whole file into memory and keeps only the first 8 bytes of the MD5 digest as a
        /// long, a shortened fingerprint rather than the full hash.
        /// </summary>
        public static long CreateHashCode(MD5 md5, string fileName)
        {
            return BitConverter.ToInt64(md5.ComputeHash(File.ReadAllBytes(fileName)), 0);
        }

        /// <summary>
        /// Returns 1 if one is greater, 2 if two is greater and 3 if equal over the shared fields;
        /// "1.2.10" vs "1.2.9" gives 1 since 10 &gt; 9 numerically, and "1.2" vs "1.2.5" gives 3
        /// because extra fields are ignored. Non-numeric parts throw.
        /// </summary>
        public static int StringCompare(string one, string two, char split)
        {
            var a1 = one.Split(split);
            var a2 = two.Split(split);
            for (int i = 0; i < a1.Length && i < a2.Length; i++)
            {
                if (int.Parse(a1[i]) > int.Parse(a2[i]))
                    return 1;
                else if (int.Parse(a1[i]) < int.Parse(a2[i]))
                    return 2;
            }

            return 3;
        }

        public static bool IsUpdate(string remote, string current)
        {
            var (rMajor, rMinor, rBuild, rRevision) = GetVersionNumber(remote);
            var (cMajor, cMinor, cBuild, cRevision) = GetVersionNumber(current);

            return (rMajor, rMinor, rBuild).CompareTo((cMajor, cMinor, cBuild)) > 0;
        }

        static (int, int, int, int) GetVersionNumber(string version)
        {
            // Needs at least four numeric parts; fewer make numbers[3] throw, and non-numeric
            // parts make int.Parse throw.
            var numbers = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var major = int.Parse(numbers[0]);
            var minor = int.Parse(numbers[1]);
            var build = int.Parse(numbers[2]);
            var revision = int.Parse(numbers[3]);
            return (major, minor, build, revision);
        }
    }
}
