/*
 * Loads a binary file list into numbered slots. Open checks that the file starts with the text
 * filelist.cfg. It then reads 128-byte slots after a 128-byte header, taking a name, description
 * and table name from each and keeping only slots that have a name. GetString cuts each
 * fixed-width field at its first zero byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DataFlex
{
    public class FileListSlot
    {
        public Int32 EntryNumber { get; set; }
        public String FileName { get; set; }
        public String Description { get; set; }
        public String TableName { get; set; }
    }
    public class DataFlexFilelist
    {
        public string filePath;
        public List<FileListSlot> Entries;

        public DataFlexFilelist()
        { }
        public DataFlexFilelist(string filelistPath)
        {
            this.Open(filelistPath);
        }

        /// <summary>
        /// FindIndex scans to the end of the array, so a zero past the field, or none at all (-1,
        /// made negative by subtracting start), yields the full count. Example: a field at 128 with
        /// a zero at 135 gives 7 bytes.
        /// </summary>
        private static string GetString(byte[] bytes, int start, int count)
        {
            int zeroTerminator = Array.FindIndex(bytes, start, (x) => x == 0x0) - start;
            if (zeroTerminator >= 0 && zeroTerminator < count)
            {
                //zero terminated, no need to use count
                return Encoding.UTF8.GetString(bytes, start, zeroTerminator);
            }
            return Encoding.UTF8.GetString(bytes, start, count);
        }
        public Boolean Open(string filelistPath)
        {
            // Entries is reset before any check, so a failed Open leaves it empty, while filePath
            // changes only once the file exists.
            Entries = new List<FileListSlot>();
            if (File.Exists(filelistPath) == false)
            {
                return false;
            }
            filePath = filelistPath;

            try
            {
                byte[] fileContents = null;
                using (FileStream reader = File.Open(filelistPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    Int32 len = Convert.ToInt32(reader.Length);
                    fileContents = new byte[len];
                    reader.Read(fileContents, 0, len);
                }
                // A file of 255 bytes or less is not parsed, and Open still returns true with no
                // entries.
                if (fileContents.Length > 255)
                {
                    if (GetString(fileContents, 0, 12).Equals("filelist.cfg") == false)
                    {
                        return false;
                    }

                    // Example: 1152 bytes gives (1152-128)/128 = 8 slots; a trailing partial slot
                    // is dropped.
                    Int32 fileSlots = (fileContents.Length - 128) / 128;


                    for (Int32 i = 0; i < fileSlots; i++)
                    {
                        // The fields sit at slot offsets 0, 41 and 74, with widths 41, 33 and 32,
                        // so the last 22 bytes of each slot are not read.
                        String fileName = GetString(fileContents, 128 + i * 128, 41);
                        String description = GetString(fileContents, 128 + i * 128 + 41, 33);
                        String tableName = GetString(fileContents, 128 + i * 128 + 41 + 33, 32);

                        if (string.IsNullOrEmpty(fileName) == false)
                        {
                            // EntryNumber is the one-based slot position, so skipped empty slots
                            // leave gaps, e.g. 1, 2, 5.
                            Entries.Add(new FileListSlot() { EntryNumber = i + 1, FileName = fileName, Description = description, TableName = tableName });
                        }
                    }
                }


            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
