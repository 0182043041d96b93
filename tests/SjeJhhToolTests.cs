/*
 * Runs the built SjeJhhTool executable as a child process with a mode letter (p, u, pr or ur) and
 * a folder. It then checks the exit code, what the tool prints and the files it leaves on disk.
 * Helpers build temp folders holding a log.txt plus the files it lists. Before unpacking, every
 * top-level file except SJE.JHH is deleted, so whatever comes back must have come out of the
 * archive. Each round-trip test follows the same order: pack, clear, unpack, compare.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class SjeJhhToolTests
    {
        // Runs the built SjeJhhTool; by default from the test output folder, which holds Encrypt.exe.
        static (int code, string output) Run(string workDir, params string[] args)
        {
            // The path has no extension, so the child started is whatever file named SjeJhhTool
            // sits in the test output folder.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "SjeJhhTool"), args);
            // A null workDir falls back to the output folder. The refusal test passes a temp
            // folder instead, so that Encrypt.exe cannot be found there.
            info.WorkingDirectory = workDir ?? AppContext.BaseDirectory;
            info.RedirectStandardOutput = true;
            using Process p = Process.Start(info);
            // Output is read to the end before waiting, so the child cannot stall on a full output
            // pipe while the test waits for it to exit.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }

        static string NewDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets a fresh,
            // separate folder.
            string dir = Path.Combine(Path.GetTempPath(), "sjejhh-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string Log(string packname, string[] names)
        {
            // For example, Log("ai", {"a.lua", "b.txt"}) gives "2\nai\na.lua\nb.txt\n": the count,
            // the pack name, then one name per line, each ending in a newline.
            return names.Length + "\n" + packname + "\n" + string.Join("\n", names) + "\n";
        }

        // Writes log.txt and one file per name whose content is "<name> content".
        static void MakeFolder(string dir, string packname, params string[] names)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "log.txt"), Log(packname, names));
            foreach (string name in names)
            {
                File.WriteAllText(Path.Combine(dir, name), name + " content");
            }
        }

        static void ClearExceptArchive(string dir)
        {
            foreach (string f in Directory.GetFiles(dir))
            {
                // Directory.GetFiles lists only this folder's own files, so subfolders and their
                // files are left in place.
                if (Path.GetFileName(f) != "SJE.JHH") File.Delete(f);
            }
        }

        static void AssertUnpacked(string dir, string packname, params string[] names)
        {
            Assert.Equal(Log(packname, names), File.ReadAllText(Path.Combine(dir, "log.txt")));
            foreach (string name in names)
            {
                Assert.Equal(name + " content", File.ReadAllText(Path.Combine(dir, name)));
            }
        }

        static bool Holds(string archive, string text)
        {
            // Latin-1 maps every byte to exactly one character, so binary archive bytes read
            // without loss and a plain-text search still works.
            return File.ReadAllText(archive, System.Text.Encoding.Latin1).Contains(text);
        }

        [Fact]
        public void PackThenUnpackRestoresFilesAndEncryptsOnlyWhatThePackNameSays()
        {
            string root = NewDir();
            string ai = Path.Combine(root, "ai");
            string data = Path.Combine(root, "data");
            MakeFolder(ai, "ai", "a.lua", "b.txt");
            MakeFolder(data, "data", "c.lua");
            MakeFolder(Path.Combine(ai, "sub"), "ai", "d.txt");

            Assert.Equal(0, Run(null, "p", ai).code);
            Assert.Equal(0, Run(null, "p", data).code);
            Assert.False(File.Exists(Path.Combine(ai, "sub", "SJE.JHH")));
            // Under pack name "ai", the .lua text must not appear in plain form while the .txt
            // text must. Under "data", the .lua text stays plain.
            Assert.False(Holds(Path.Combine(ai, "SJE.JHH"), "a.lua content"));
            Assert.True(Holds(Path.Combine(ai, "SJE.JHH"), "b.txt content"));
            Assert.True(Holds(Path.Combine(data, "SJE.JHH"), "c.lua content"));

            ClearExceptArchive(ai);
            ClearExceptArchive(data);
            Assert.Equal(0, Run(null, "u", ai).code);
            Assert.Equal(0, Run(null, "u", data).code);
            AssertUnpacked(ai, "ai", "a.lua", "b.txt");
            AssertUnpacked(data, "data", "c.lua");
        }

        [Fact]
        public void RecursivePackAndUnpackVisitEveryFolderBelow()
        {
            string root = NewDir();
            string a = Path.Combine(root, "a");
            string b = Path.Combine(a, "b");
            MakeFolder(a, "config", "x.txt");
            MakeFolder(b, "ui", "y.uis");

            Assert.Equal(0, Run(null, "pr", root).code);
            // The root has no log.txt and must get no archive. Only folders a and b are packed.
            Assert.False(File.Exists(Path.Combine(root, "SJE.JHH")));
            ClearExceptArchive(a);
            ClearExceptArchive(b);
            Assert.Equal(0, Run(null, "ur", root).code);
            AssertUnpacked(a, "config", "x.txt");
            AssertUnpacked(b, "ui", "y.uis");
        }

        [Fact]
        public void RefusesBadArgumentsMissingFolderMissingHelperAndEntriesOutsideTheFolder()
        {
            string root = NewDir();
            // A mode letter without a folder argument is refused with exit code 1.
            Assert.Equal(1, Run(null, "u").code);
            (int code, string output) = Run(null, "x", root);
            Assert.Equal(1, code);
            Assert.Contains("usage:", output);
            (code, output) = Run(null, "u", Path.Combine(root, "none"));
            Assert.Equal(1, code);
            Assert.Contains("not found.", output);
            (code, output) = Run(root, "u", root);
            Assert.Equal(1, code);
            Assert.Contains("Encrypt.exe not found", output);

            // Pack takes "../x" as it is, so unpacking that archive must refuse it.
            string inner = Path.Combine(root, "inner");
            Directory.CreateDirectory(inner);
            File.WriteAllText(Path.Combine(root, "x"), "outside");
            // The single listed entry "../x" refers to the file x in root, one level above inner.
            File.WriteAllText(Path.Combine(inner, "log.txt"), "1\ndata\n../x\n");
            Assert.Equal(0, Run(null, "p", inner).code);
            File.Delete(Path.Combine(root, "x"));
            Assert.Contains("points outside the archive folder", Run(null, "u", inner).output);
            Assert.False(File.Exists(Path.Combine(root, "x")));
        }
    }
}
