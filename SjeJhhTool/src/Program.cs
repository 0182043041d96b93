/*
 * Packs and unpacks SJE.JHH archives in a folder, optionally walking subfolders. Unpack reads the
 * 8-byte header, copies out and decrypts the index, then writes each entry to its own file and
 * lists the pack name and entry names in log.txt. Pack reads that log back and rebuilds the
 * archive in the same layout. Both directions run the external Encrypt.exe with the same argument
 * shape, and both rely on the process working directory set by PackDir or UnpackDir, because every
 * archive, log and temporary file name is relative.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace SjeJhhTool
{
    class Program
    {
        /// <summary>
        /// Set in Start before any directory change, so FullName stays an absolute path after the
        /// working directory moves.
        /// </summary>
        FileInfo enc;
        private string indexkey = "1111";
        private string contentkey = "TOJ";
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so every entry under a pack name starting with
        /// "config" counts, while "ai" needs a .lua name and "ui" needs a .uis name; for example,
        /// pack "ui" with "a.lua" gives false.
        /// </summary>
        private bool IsEncrypted(string path, string fn)
        {
            return path.StartsWith("config") ||
                fn.EndsWith(".lua") && path.StartsWith("ai") ||
                fn.EndsWith(".uis") && path.StartsWith("ui");
        }
        /// <summary>
        /// The same call encrypts in Pack and decrypts in Unpack, with only the input and output
        /// file names swapped. It blocks until the process exits, so the output file exists before
        /// the caller opens it, but the exit code is not checked.
        /// </summary>
        private void Encrypt(string i, string o, string pass)
        {
            ProcessStartInfo info = new ProcessStartInfo(enc.FullName, String.Format("\"{0}\" \"{1}\" {2}", i, o, pass));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using Process pr = Process.Start(info);
            pr.WaitForExit();
        }
        static void Main(string[] args)
        {
            new Program().Start(args);
        }
        void Usage()
        {
            Console.WriteLine("usage:");
            Console.WriteLine("SjeJhhTool.exe command path");
            Console.WriteLine("available commands:");
            Console.WriteLine("u = unpack");
            Console.WriteLine("ur = unpack recursive");
            Console.WriteLine("p = pack");
            Console.WriteLine("pr = pack recursive");
        }
        void Start(string[] args)
        {
            // Resolved against the directory the tool was started in, which is checked before the
            // arguments.
            enc = new FileInfo(@"Encrypt.exe");
            if (!enc.Exists)
            {
                Console.WriteLine("Encrypt.exe not found");
                Environment.Exit(1);
            }
            if (args.Length != 2)
            {
                Usage();
                Environment.Exit(1);
            }
            string command = args[0];
            string path = args[1];
            if (!Directory.Exists(path))
            {
                Console.WriteLine("Directory {0} not found.", path);
                Environment.Exit(1);
            }
            switch (command)
            {
                case "u":
                    UnpackDir(path, false);
                    break;
                case "p":
                    PackDir(path, false);
                    break;
                case "ur":
                    UnpackDir(path, true);
                    break;
                case "pr":
                    PackDir(path, true);
                    break;
                default:
                    Usage();
                    Environment.Exit(1);
                    break;
            }
        }
        /// <summary>
        /// Changes the working directory to each visited folder before DoPack, since Pack opens
        /// log.txt, the entry files and SJE.JHH by relative name. Recursive calls pass absolute
        /// subfolder paths, so changing directory does not break the walk.
        /// </summary>
        void PackDir(string path, bool r)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            Environment.CurrentDirectory = path;
            // Only folders holding a log.txt, as written by a previous unpack, are packed.
            if (File.Exists("log.txt"))
            {
                DoPack(path);
            }
            if (r)
            {
                foreach (var subdir in dir.GetDirectories())
                {
                    PackDir(subdir.FullName, r);
                }
            }
        }
        void UnpackDir(string path, bool r)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            Environment.CurrentDirectory = path;
            if (File.Exists("SJE.JHH"))
            {
                DoUnpack(path);
            }
            if (r)
            {
                foreach (var subdir in dir.GetDirectories())
                {
                    UnpackDir(subdir.FullName, r);
                }
            }
        }
        /// <summary>
        /// An exception from any step of Unpack is printed and swallowed, so the recursive walk
        /// continues with the next folder; entries already extracted stay on disk.
        /// </summary>
        void DoUnpack(string path)
        {
            string filename = Path.Combine(path, "SJE.JHH");
            try
            {
                Console.WriteLine("Processing file {0}:", filename);
                Unpack();
                Console.WriteLine("File {0} was processed successfully", filename);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("Error with processing file {0}:", filename);
                Console.WriteLine(e.Message);
            }
        }
        void DoPack(string path)
        {
            string filename = Path.Combine(path, "log.txt");
            try
            {
                Console.WriteLine("Processing file {0}:", filename);
                Pack();
                Console.WriteLine("File {0} was processed successfully", filename);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("Error with processing file {0}:", filename);
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// A trailing separator is added so that a folder such as "data2" does not pass as inside
        /// "data". An entry like "../x" resolves outside the folder and throws, which ends this
        /// archive's unpack.
        /// </summary>
        private void CheckEntryName(string fn)
        {
            string baseDir = Path.GetFullPath(Environment.CurrentDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(Path.Combine(baseDir, fn));
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(String.Format("Entry name {0} points outside the archive folder.", fn));
            }
        }
        /// <summary>
        /// Reads characters until a '\0' terminator and ignores the stored length field.
        /// </summary>
        private string ReadString(BinaryReader r)
        {
            StringBuilder s = new StringBuilder();
            for (char c = r.ReadChar(); c != '\0'; c = r.ReadChar())
            {
                s.Append(c);
            }
            return s.ToString();
        }
        void Pack()
        {
            using StreamReader sr = new StreamReader("log.txt");
            // The count is written to the index as read, not counted from the lines that follow.
            int n = Int32.Parse(sr.ReadLine());
            string packname = sr.ReadLine();
            using FileStream pfs = File.Open("SJE.JHH", FileMode.Create);
            BinaryWriter pbw = new BinaryWriter(pfs);
            using FileStream ifs = File.Open("idx", FileMode.Create);
            BinaryWriter ibw = new BinaryWriter(ifs);
            // Placeholder header, overwritten once the index position and length are known.
            pbw.Write(0);
            pbw.Write(0);
            ibw.Write(n);
            // Each name is stored as its length plus one, the ASCII bytes and a single zero byte
            // for the terminator.
            ibw.Write(packname.Length + 1);
            ibw.Write(Encoding.ASCII.GetBytes(packname));
            ibw.Write((char)0);
            while (!sr.EndOfStream)
            {
                string filename = sr.ReadLine();
                bool enp = IsEncrypted(packname, filename);
                if (enp)
                {
                    Console.WriteLine("Encrypting {0}...", filename);
                    Encrypt(filename, filename + ".enc", String.Format("\"{0}\"", contentkey));
                }
                Console.WriteLine("Inserting {0}...", filename);
                using FileStream fs = File.OpenRead(filename + (enp ? ".enc" : ""));
                BinaryReader br = new BinaryReader(fs);
                ibw.Write(filename.Length + 1);
                ibw.Write(Encoding.ASCII.GetBytes(filename));
                ibw.Write((char)0);
                // Offsets and lengths are 32-bit. For example, entries of 10 and 20 bytes land at
                // offsets 8 and 18, and the index then starts at 38.
                ibw.Write((int)pfs.Position);
                ibw.Write((int)fs.Length);
                pbw.Write(br.ReadBytes((int)fs.Length));
                br.Close();
                fs.Close();
            }
            ibw.Close();
            ifs.Close();
            // The index follows the last entry, so the end of the data is its offset.
            int idxoffset = (int)pfs.Position;
            Console.WriteLine("Encrypting index...");
            // Only the index file is encrypted, with the index key. The idx and .enc files stay in
            // the folder afterwards.
            Encrypt("idx", "idx.enc", String.Format("\"{0}\"", indexkey));
            Console.WriteLine("Inserting index...");
            using FileStream il = File.OpenRead("idx.enc");
            BinaryReader ir = new BinaryReader(il);
            int idxlen = (int)il.Length;
            pbw.Write(ir.ReadBytes((int)il.Length));
            // Seeking back fills in the header. The writer has not been closed yet, so pfs is
            // still open.
            pbw.Seek(0, SeekOrigin.Begin);
            pbw.Write(idxoffset);
            pbw.Write(idxlen);
            Console.WriteLine("index offset: {0:x}, index length: {1:x}", idxoffset, idxlen);
            ir.Close();
            il.Close();
            pbw.Close();
            pfs.Close();
        }
        /// <summary>
        /// Mirrors Pack and writes a log.txt that Pack can read back.
        /// </summary>
        void Unpack()
        {
            using FileStream fs = File.OpenRead("SJE.JHH");
            BinaryReader br = new BinaryReader(fs);
            using StreamWriter sw = new StreamWriter("log.txt");
            int idxoffset = br.ReadInt32();
            int idxlen = br.ReadInt32();
            Console.WriteLine("index offset: {0:x}, index length: {1:x}", idxoffset, idxlen);
            // The raw index bytes are copied to idx.enc and decrypted to idx, which is then
            // parsed.
            fs.Seek(idxoffset, SeekOrigin.Begin);
            Console.WriteLine("Extracting index...");
            using FileStream il = File.Open("idx.enc", FileMode.Create);
            BinaryWriter iw = new BinaryWriter(il);
            iw.Write(br.ReadBytes(idxlen));
            iw.Close();
            il.Close();
            Console.WriteLine("Decrypting index...");
            Encrypt("idx.enc", "idx", String.Format("\"{0}\"", indexkey));
            using FileStream ifs = File.OpenRead("idx");
            BinaryReader ir = new BinaryReader(ifs);
            int n = ir.ReadInt32();
            sw.WriteLine(n);
            // Skips the stored name length; ReadString finds the end of the name from its
            // terminator instead.
            ir.ReadInt32();
            string packname = ReadString(ir);
            sw.WriteLine(packname);
            for (int i = 0; i < n; i++)
            {
                ir.ReadInt32();
                string fn = ReadString(ir);
                // Checked before any file is created for this entry.
                CheckEntryName(fn);
                int offset = ir.ReadInt32();
                int length = ir.ReadInt32();
                sw.WriteLine(fn);
                bool enp = IsEncrypted(packname, fn);
                Console.WriteLine("Extracting {0}...", fn);
                using FileStream ofs = File.Open(fn + (enp ? ".enc" : ""), FileMode.Create);
                BinaryWriter bw = new BinaryWriter(ofs);
                // Each entry is read by absolute offset, so the order of entries in the index does
                // not matter.
                fs.Seek(offset, SeekOrigin.Begin);
                bw.Write(br.ReadBytes(length));
                bw.Close();
                ofs.Close();
                if (enp)
                {
                    Console.WriteLine("Decrypting {0}...", fn);
                    Encrypt(fn + ".enc", fn, String.Format("\"{0}\"", contentkey));
                }
            }
            ir.Close();
            ifs.Close();
            br.Close();
            fs.Close();
            sw.Close();
        }


    }
}
