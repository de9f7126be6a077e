using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace jalnoDexLauncher
{
    /// <summary>
    /// Patch.json of the launcher or an app: its version, the file to run and its files, named
    /// relative to the folder, with their hashes (Utility.CreateHashCode).
    /// </summary>
    [Serializable]
    public class PatchInfo
    {
        [Serializable]
        public class PatchFile
        {
            public string name;
            public long hash;
        }

        public string version;
        public string execute;
        public List<PatchFile> files = new List<PatchFile>();

        public List<PatchFile> GetChangedFiles(string directory)
        {
            using (var md5 = MD5.Create())
            {
                return files.Where(file =>
                {
                    var path = Path.Combine(directory, file.name);
                    return !File.Exists(path) || Utility.CreateHashCode(md5, path) != file.hash;
                }).ToList();
            }
        }

        /// <summary>
        /// Downloads the changed files one after the other from the server folder url into directory.
        /// progress gets the file's name and the percent of the whole; completed gets true at the end,
        /// or false at the first file that fails.
        /// </summary>
        public void Download(string url, string directory, Action<string, int> progress, Action<bool> completed)
        {
            Download(GetChangedFiles(directory), 0, url, directory, progress, completed);
        }

        private static void Download(List<PatchFile> changed, int index, string url, string directory, Action<string, int> progress, Action<bool> completed)
        {
            if (index == changed.Count)
            {
                completed(true);
                return;
            }
            var file = changed[index];
            var path = Path.Combine(directory, file.name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            JalnoDexWebRequest.SaveDataAsync(url + file.name, path,
                (s, e) => progress(file.name, (index * 100 + e.ProgressPercentage) / changed.Count),
                (s, e) =>
                {
                    if (e.Error != null)
                        completed(false);
                    else
                        Download(changed, index + 1, url, directory, progress, completed);
                });
        }
    }
}
