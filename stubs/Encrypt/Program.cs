// Stand-in for Encrypt.exe, the outside helper that SjeJhhTool starts as
// Encrypt.exe "<input>" "<output>" <key>. It XORs each byte of the input with the key's bytes
// in turn and writes the output, so the same call undoes it.
using System.IO;
using System.Text;

namespace Encrypt
{
    class Program
    {
        static void Main(string[] args)
        {
            byte[] data = File.ReadAllBytes(args[0]);
            byte[] key = Encoding.ASCII.GetBytes(args[2]);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= key[i % key.Length];
            }
            File.WriteAllBytes(args[1], data);
        }
    }
}
