/*
 * Round-trip tests for files_to_file: tests build fresh temporary folders, pack or hand-write a
 * pack file, extract it elsewhere and compare the trees byte for byte. A hand-built pack checks
 * that extraction overwrites existing files and skips entries that climb out of the target folder.
 * A last test checks how stored paths split into folder and name.
 */
namespace installer_lisp_lib
{
    using System;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class files_to_file_tests
    {
        /// <summary>
        /// A GUID-named folder under the temp directory keeps each test's files apart.
        /// </summary>
        static string новая_папка()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        static void сравнить_папки(string ожидаемая, string полученная)
        {
            // Relative paths keep their leading separator, so folder plus relative path below
            // rebuilds the full path; sorting removes dependence on enumeration order.
            Func<string, string[]> файлы = папка => Directory.GetFiles(папка, "*", SearchOption.AllDirectories).Select(f => f.Substring(папка.Length)).OrderBy(f => f).ToArray();
            Assert.Equal(файлы(ожидаемая), файлы(полученная));
            foreach (string f in файлы(ожидаемая))
            {
                Assert.Equal(File.ReadAllBytes(ожидаемая + f), File.ReadAllBytes(полученная + f));
            }
        }

        [Fact]
        public void pack_then_unpack_gives_nested_folders_back()
        {
            // The pack gets its own folder so it is not packed itself.
            string папка = новая_папка(), распаковка = новая_папка(), пакет = новая_папка() + "\\out.pack";
            Directory.CreateDirectory(Path.Combine(папка, "sub", "deep"));
            File.WriteAllText(Path.Combine(папка, "a.txt"), "a");
            File.WriteAllText(Path.Combine(папка, "sub", "b.txt"), "bb");
            File.WriteAllText(Path.Combine(папка, "sub", "файл.txt"), "ф");
            File.WriteAllBytes(Path.Combine(папка, "sub", "deep", "c.bin"), new byte[] { 0, 1, 2, 255 });
            files_to_file packer = new files_to_file();
            packer.make_pack_file(папка, пакет);
            Assert.Equal(4, packer.files_count);
            packer.extract_pack_file(пакет, распаковка);
            сравнить_папки(папка, распаковка);
        }

        [Fact]
        public void one_file_packed_twice_into_bare_name_leaves_old_pack_out()
        {
            string папка = новая_папка(), распаковка = новая_папка();
            File.WriteAllText(Path.Combine(папка, "a.txt"), "a");
            files_to_file packer = new files_to_file();
            packer.make_pack_file(папка, "out.pack");
            packer.make_pack_file(папка, "out.pack");
            // Extracting from the packed folder shows that a bare pack name lands there; only
            // a.txt may come out, so the pack is deleted before comparing.
            packer.extract_pack_file(Path.Combine(папка, "out.pack"), распаковка);
            File.Delete(Path.Combine(папка, "out.pack"));
            сравнить_папки(папка, распаковка);
        }

        [Fact]
        public void unpack_replaces_file_and_skips_path_leaving_folder()
        {
            string папка = новая_папка(), распаковка = Directory.CreateDirectory(Path.Combine(папка, "out")).FullName;
            string пакет = Path.Combine(папка, "evil.pack");
            using (BinaryWriter writer = new BinaryWriter(File.Create(пакет), System.Text.Encoding.Default))
            {
                // Entry count, then for each entry a NUL-terminated name, a data offset and a
                // length, then the data; at one byte per character the header is 4 + (6 + 16) +
                // (12 + 16) = 54, so "new" starts at 54 and "bad" at 57.
                writer.Write(2);
                writer.Write("a.txt\0".ToCharArray());
                writer.Write(54L);
                writer.Write(3L);
                writer.Write("..\\evil.txt\0".ToCharArray());
                writer.Write(57L);
                writer.Write(3L);
                writer.Write("newbad".ToCharArray());
            }
            File.WriteAllText(Path.Combine(распаковка, "a.txt"), "old file");
            new files_to_file().extract_pack_file(пакет, распаковка);
            Assert.Equal("new", File.ReadAllText(Path.Combine(распаковка, "a.txt")));
            // The second entry resolves to the extraction folder's parent, where nothing may be
            // written.
            Assert.False(File.Exists(Path.Combine(папка, "evil.txt")));
        }

        [Fact]
        public void split_stored_path()
        {
            files_to_file packer = new files_to_file();
            Assert.Equal("sub\\deep", packer.выделить_путь_файла("sub\\deep\\c.bin"));
            Assert.Equal("c.bin", packer.выделить_имя_файла("sub\\deep\\c.bin"));
            Assert.Equal("", packer.выделить_путь_файла("a.txt"));
            Assert.Equal("a.txt", packer.выделить_имя_файла("a.txt"));
        }
    }
}
