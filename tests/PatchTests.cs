/*
 * Tests PatchInfo, JalnoDexWebRequest and Utility against an HttpListener on a free loopback port.
 * The listener serves the texts that a test puts in served, keyed by path without the leading
 * slash, and answers 404 for anything else. Each test works in its own temporary folder. Wait
 * turns a callback into an awaited result that fails after ten seconds. LocalFile writes a file
 * and records its real hash, so that file counts as unchanged.
 */
using jalnoDexLauncher;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace pelreNo.Tests
{
    /// <summary>
    /// Patch.json and the patch download against an HttpListener on 127.0.0.1.
    /// </summary>
    public class PatchTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> served = new Dictionary<string, string>();
        private readonly string url;
        private readonly string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public PatchTests()
        {
            // Port 0 makes the system choose a free port; the listener is stopped at once so the
            // HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(directory, true);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener in Dispose makes this throw, which ends the loop.
                    context = await listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                // For example, a request for /app/a.txt looks up "app/a.txt".
                if (served.TryGetValue(context.Request.Url.AbsolutePath.Substring(1), out var text))
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        private static async Task<T> Wait<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            start(done.SetResult);
            // Assert.Same fails the test when the delay wins, that is, when the callback has not
            // fired within ten seconds.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(10000)));
            return done.Task.Result;
        }

        private PatchInfo.PatchFile LocalFile(string name, string text)
        {
            var path = Path.Combine(directory, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // The hash is taken from the file as written, so GetChangedFiles treats the file as
            // unchanged until it is rewritten.
            using (var md5 = MD5.Create())
                return new PatchInfo.PatchFile { name = name, hash = Utility.CreateHashCode(md5, path) };
        }

        [Fact]
        public async Task PatchInfoIsReadFromServedPatchJson()
        {
            // The hash is a JSON number that must fit the long field exactly.
            served["app/Patch.json"] = "{ \"version\": \"1.0.2.0\", \"execute\": \"renvoza.exe\", \"files\": [ { \"name\": \"renvoza.exe\", \"hash\": -4170394371271446466 } ] }";

            var patch = await Wait<PatchInfo>(done => JalnoDexWebRequest.WebRequest(url + "app/Patch.json", done));

            Assert.Equal("1.0.2.0", patch.version);
            Assert.Equal("renvoza.exe", patch.execute);
            Assert.Equal("renvoza.exe", patch.files.Single().name);
            Assert.Equal(-4170394371271446466, patch.files.Single().hash);
        }

        [Fact]
        public void ChangedFilesAreTheMissingAndTheChanged()
        {
            var same = LocalFile("same.txt", "same");
            var changed = LocalFile("changed.txt", "new");
            // The recorded hash is for "new" but the file now holds "old", so the hash no longer
            // matches.
            File.WriteAllText(Path.Combine(directory, "changed.txt"), "old");
            var missing = new PatchInfo.PatchFile { name = "sub/missing.txt", hash = 1 };
            var patch = new PatchInfo { files = { same, changed, missing } };

            // The result keeps the order of files; the missing file's folder does not exist at
            // all.
            Assert.Equal(new[] { changed, missing }, patch.GetChangedFiles(directory));
        }

        [Fact]
        public async Task DownloadLandsChangedFilesWithTheirHashes()
        {
            var patch = new PatchInfo { files = { LocalFile("a.txt", "a"), LocalFile("data/b.txt", "bb") } };
            served["app/a.txt"] = "a";
            served["app/data/b.txt"] = "bb";
            // Deleting the folder after hashing makes both files missing, so Download must
            // recreate data/ and fetch both files.
            Directory.Delete(directory, true);
            var progress = new ConcurrentQueue<string>();

            Assert.True(await Wait<bool>(done => patch.Download(url + "app/", directory, (name, percent) => progress.Enqueue(name), done)));

            // Nothing counts as changed afterwards, so the downloaded bytes match the recorded
            // hashes.
            Assert.Empty(patch.GetChangedFiles(directory));
            Assert.Contains("a.txt", progress);
        }

        [Fact]
        public async Task DownloadFailsAtAFileTheServerLacks()
        {
            var patch = new PatchInfo { files = { LocalFile("a.txt", "a"), LocalFile("lacking.txt", "x") } };
            served["app/a.txt"] = "a";
            Directory.Delete(directory, true);

            // The second file gets a 404, so completed receives false.
            Assert.False(await Wait<bool>(done => patch.Download(url + "app/", directory, (name, percent) => { }, done)));
            // The file fetched before the failure stays on disk.
            Assert.Equal("a", File.ReadAllText(Path.Combine(directory, "a.txt")));
        }

        [Fact]
        public void VersionRules()
        {
            // IsUpdate is true only when the first three parts are newer; a higher fourth part, an
            // older version or an equal one gives false.
            Assert.True(Utility.IsUpdate("1.0.3.0", "1.0.2.0"));
            Assert.True(Utility.IsUpdate("2.0.0.0", "1.9.9.0"));
            Assert.False(Utility.IsUpdate("1.0.2.9", "1.0.2.0"));
            Assert.False(Utility.IsUpdate("1.0.5.0", "1.1.0.0"));
            Assert.False(Utility.IsUpdate("1.0.2.0", "1.0.2.0"));

            // StringCompare compares part by part as numbers and returns 1 when the first is
            // higher, 2 when it is lower and 3 when they are equal.
            Assert.Equal(1, Utility.StringCompare("1.0.10.0", "1.0.9.0", '.'));
            Assert.Equal(2, Utility.StringCompare("1.0.9.0", "1.1.0.0", '.'));
            Assert.Equal(3, Utility.StringCompare("1.0.2.0", "1.0.2.0", '.'));
        }

        [Fact]
        public async Task MissingServerFileGivesNullAndFailedCheck()
        {
            served["app/Patch.json"] = "{}";

            // A 404 gives a null result and a failed check, while any served file, even "{}",
            // passes the check.
            Assert.Null(await Wait<PatchInfo>(done => JalnoDexWebRequest.WebRequest(url + "app/Noti.json", done)));
            Assert.False(JalnoDexWebRequest.CheckUrl(url + "app/Noti.json"));
            Assert.True(JalnoDexWebRequest.CheckUrl(url + "app/Patch.json"));
        }
    }
}
