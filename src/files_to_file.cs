/*
 * Packs every file under a directory into one archive file and unpacks such an archive back onto
 * disk. make_pack_file writes a header of a 4-byte entry count, then per file its relative name in
 * Encoding.Default, a zero byte, an 8-byte start offset and an 8-byte size, followed by the file
 * contents in header order. extract_pack_file reads that header into a list of files_table
 * entries, then seeks to each offset and copies the bytes out. Names use backslash separators on
 * both sides, and the two helper methods split them into directory and file name.
 */
namespace installer_lisp_lib
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class files_to_file
    {
        /// <summary>
        /// Set by make_pack_file to the number of files found under the source directory, counted
        /// before the pack file itself is excluded.
        /// </summary>
        public int files_count;
        public void extract_pack_file(string file_name, string путь_для_распаковки)
        {
            List<files_table> оглавление = new List<files_table>();
            // A trailing backslash lets the relative directory be appended directly; an empty path
            // throws here.
            if (путь_для_распаковки.Substring(путь_для_распаковки.Length - 1) != "\\")
            {
                путь_для_распаковки = путь_для_распаковки + "\\";
            }
            FileStream pack_файл = new FileStream(file_name, FileMode.Open, FileAccess.Read);
            pack_файл.Position = 0;
            // Eight bytes so the same buffer holds the 8-byte offset and size fields; the count
            // uses only the first four.
            byte[] four_bytes = new byte[8];
            byte[] byte_buff = new byte[1];
            pack_файл.Read(four_bytes, 0, 4);
            int file_count = BitConverter.ToInt32(four_bytes, 0);
            int cur_files = 0;
            List<byte> имя_файла = new List<byte>();
            // Name bytes accumulate until a zero terminator, which completes one entry and is
            // followed by its two 8-byte fields.
            while (cur_files < file_count)
            {
                pack_файл.Read(byte_buff, 0, 1);
                if (byte_buff[0] != 0)
                {
                    имя_файла.Add(byte_buff[0]);
                }
                else
                {
                    cur_files++;
                    pack_файл.Read(four_bytes, 0, 8);
                    int start = BitConverter.ToInt32(four_bytes, 0);
                    pack_файл.Read(four_bytes, 0, 8);
                    // ToInt32 takes only the low four of the eight bytes read for each field.
                    int size = BitConverter.ToInt32(four_bytes, 0);
                    оглавление.Add(new files_table(System.Text.Encoding.Default.GetString(имя_файла.ToArray()), start, size));
                    имя_файла.Clear();
                }
            }
            cur_files = 1;
            string полный_путь_распаковки = Path.GetFullPath(путь_для_распаковки);
            foreach (files_table file_into_pack in оглавление)
            {
                cur_files++;
                string short_name = выделить_имя_файла(file_into_pack.file_name);
                string promej_path = выделить_путь_файла(file_into_pack.file_name);
                string path_to_file = путь_для_распаковки + promej_path;
                if (path_to_file.Substring(path_to_file.Length - 1) != "\\")
                {
                    path_to_file = path_to_file + "\\";
                }
                string full_file_name = path_to_file + short_name;
                // An entry whose resolved path does not begin with the extraction root, compared
                // case-insensitively, is skipped without error.
                if (!Path.GetFullPath(full_file_name).StartsWith(полный_путь_распаковки, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!(Directory.Exists(path_to_file)))
                {
                    Directory.CreateDirectory(path_to_file);
                }
                if (File.Exists(full_file_name))
                {
                    File.Delete(full_file_name);
                }
                FileStream new_file = new FileStream(full_file_name, FileMode.Create, FileAccess.Write);
                // The one-byte buffer is resized to each entry's size and reused for the copy.
                Array.Resize(ref byte_buff, Convert.ToInt32(file_into_pack.size));

                pack_файл.Position = file_into_pack.start_adress;
                pack_файл.Read(byte_buff, 0, Convert.ToInt32(file_into_pack.size));
                new_file.Write(byte_buff, 0, Convert.ToInt32(file_into_pack.size));
                new_file.Close();
            }
            pack_файл.Close();
        }
        public void make_pack_file(string path, string file_name)
        {
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            if (files.Length != 0)
            {
                files_count = files.Length;
                List<files_table> оглавление = new List<files_table>();
                if(path.Substring(path.Length - 1) != "\\")
                {
                    path += "\\";
                }
                // A bare file name places the pack inside the source directory; the full-path
                // comparison below keeps it out of its own contents.
                if (file_name.IndexOf("\\") == -1)
                {
                    file_name = path + file_name;
                }
                int counter = 0;
                // The header starts after the 4-byte count, and each entry adds its name bytes
                // plus 17 (zero byte and two 8-byte fields). For names "a.txt" and "d\b" this goes
                // 4, 26, 46, so data begins at byte 46.
                long next_byte = 4;
                foreach (string file_name_into_here in files)
                {
                    if (Path.GetFullPath(file_name_into_here) != Path.GetFullPath(file_name))
                    {
                        FileInfo fileinf = new FileInfo(file_name_into_here);
                        long size = fileinf.Length;
                        string имя_в_пакете = file_name_into_here.Substring(path.Length).Replace(Path.DirectorySeparatorChar, '\\');
                        оглавление.Add(new files_table(имя_в_пакете, next_byte, size));
                        counter++;
                        next_byte += System.Text.Encoding.Default.GetByteCount(имя_в_пакете) + 17;
                    }
                }
                FileStream pack_файл = new FileStream(file_name, FileMode.Create, FileAccess.ReadWrite);
                pack_файл.Write(BitConverter.GetBytes(counter), 0, 4);
                foreach (files_table file_info in оглавление)
                {
                    byte[] this_buff = System.Text.Encoding.Default.GetBytes(file_info.file_name);
                    pack_файл.Write(this_buff, 0, this_buff.Length);
                    pack_файл.Write(BitConverter.GetBytes(0), 0, 1);
                    // next_byte now equals the header length, so each start is a running sum of
                    // sizes: with sizes 10 and 20 the entries start at 46 and 56. The start_adress
                    // values stored in the first loop are not written.
                    pack_файл.Write(BitConverter.GetBytes(next_byte), 0, 8);
                    pack_файл.Write(BitConverter.GetBytes(file_info.size), 0, 8);
                    next_byte += file_info.size;
                }
                // Contents go out in the same order as the header entries, which the offsets
                // depend on.
                foreach (files_table file_info in оглавление)
                {
                    byte[] buff = System.IO.File.ReadAllBytes(path + file_info.file_name);
                    pack_файл.Write(buff, 0, buff.Length);
                }
                pack_файл.Close();
            }
        }
        /// <summary>
        /// One header entry: name relative to the packed root, offset of its data in the pack, and
        /// length in bytes.
        /// </summary>
        public struct files_table
        {
            public string file_name;
            public long start_adress;
            public long size;
            public files_table(string file_name, long start_adress, long size)
            {
                this.file_name = file_name;
                this.start_adress = start_adress;
                this.size = size;
            }
        }
        /// <summary>
        /// Returns the text after the last backslash, so "d\b" gives "b"; a name with no backslash
        /// is returned whole.
        /// </summary>
        public string выделить_имя_файла(string путь)
        {
            int slash_index = путь.LastIndexOf("\\");
            if (slash_index == -1) return путь;
            return путь.Substring(slash_index+1);
        }
        /// <summary>
        /// Returns the text before the last backslash, so "d\b" gives "d"; with no backslash it
        /// returns "", placing the file directly in the extraction root.
        /// </summary>
        public string выделить_путь_файла(string путь)
        {
            int slash_index = путь.LastIndexOf("\\");
            if (slash_index == -1) return "";
            return путь.Substring(0, slash_index);
        }
    }
}
