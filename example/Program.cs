/*
 * Command-line entry: "pack" packs folder args[1] into file args[2] and prints the file count;
 * "unpack" extracts pack args[1] into folder args[2]; other commands do nothing.
 */
namespace installer_lisp_lib
{
    using System;
    using System.IO;

    class Program
    {
        static void Main(string[] args)
        {
            files_to_file packer = new files_to_file();
            if (args[0] == "pack")
            {
                packer.make_pack_file(Path.GetFullPath(args[1]), args[2]);
                Console.WriteLine(packer.files_count);
            }
            else if (args[0] == "unpack")
            {
                packer.extract_pack_file(args[1], Path.GetFullPath(args[2]));
            }
        }
    }
}
