/*
 * Packs several files into one container and later pulls a single named entry back out. The layout
 * is a 4-byte entry count, then one section per file: a 522-byte UTF-16 name field, the file
 * length as an 8-byte unsigned integer, the file bytes, and padding to a multiple of 16.
 * WriteContainer passes each finished section through Utility.ForwardBits then
 * Utility.ForwardBytes; ExtractData loads the input through a ReadAllFile overload, applies
 * ForwardBytes then ForwardBits to everything after the count, and walks the sections. Integers go
 * through BitConverter in the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Shared
{
    public class ContainerFileUtility
    {
        /// <summary>
        /// Returns the file length and replaces file_data with the contents; a null path or an
        /// empty file returns 0 and leaves file_data as passed, and a missing file throws from the
        /// FileStream constructor.
        /// </summary>
        public static int ReadAllFile(string file_path, ref byte[] file_data)            
        {
            int filecapacity = 0;
            if (file_path != null)
            {
                FileStream fileStream = new FileStream(file_path, FileMode.Open, FileAccess.Read);
                if (fileStream != null)
                {
                    filecapacity = (int)fileStream.Length;
                    if (filecapacity > 0)
                    {
                        file_data = new byte[filecapacity];
                        BinaryReader vecReader = new BinaryReader(fileStream);
                        if (vecReader != null)
                        {
                            file_data = vecReader.ReadBytes(filecapacity);
                            vecReader.Close();
                        }
                    }
                    fileStream.Close();
                }
            }
            return filecapacity;
        }

        /// <summary>
        /// Copies the rest of the stream into a new array and closes the stream, so the caller
        /// cannot reuse it; with a null stream the result is the passed array's length.
        /// </summary>
        public static int ReadAllFile(Stream stream, ref byte[] file_data)
        {
            if (stream != null)
            {
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                file_data = ms.ToArray();
                stream.Close();
            }
            return file_data.Length;
        }

        /// <summary>
        /// Returns the length of the first entry whose name matches chunk_name and copies it into
        /// xml_data, which is assigned only then; returns 0 on no match, on input under 4 bytes or
        /// on a data_obj that is neither a path string nor a Stream, and -1 when a section overruns
        /// the data.
        /// </summary>
        public static int ExtractData(object data_obj, string chunk_name, ref byte[] xml_data)
        {
            int ret = 0;
            int file_len = 0;
            byte[] file_data_out = null;

            if (data_obj is string)
            {
                file_len = ContainerFileUtility.ReadAllFile(data_obj as string, ref file_data_out);
            }
            else if (data_obj is Stream)
            {
                file_len = ContainerFileUtility.ReadAllFile(data_obj as Stream, ref file_data_out);
            }

            if (file_data_out != null && file_len >= 4 && file_len <= file_data_out.Length)
            {
                // The count at offset 0 is read untransformed; only bytes from offset 4 on pass
                // through the transforms.
                int hoff = 4;
                Utility.ForwardBytes(file_data_out, hoff, file_len - hoff);
                Utility.ForwardBits(file_data_out, hoff, file_len - hoff);

                int num_entry = BitConverter.ToInt32(file_data_out, 0);
                int heap_offset = 4;
                for (int i = 0; i < num_entry; i++)
                {
                    int save_offset = heap_offset;
                    if (heap_offset < 0 || file_len - heap_offset < 522 + 8)
                    {
                        ret = -1;
                        break;
                    }
                    string item_nameonly = System.Text.Encoding.Unicode.GetString(file_data_out, heap_offset, 522).Trim('\0');
                    heap_offset += 522;
                    UInt64 item_sec_file_len = BitConverter.ToUInt64(file_data_out, heap_offset);
                    heap_offset += 8;
                    // An entry claiming more bytes than remain after its header ends the walk with
                    // -1 instead of reading past the array.
                    if (item_sec_file_len > (UInt64)(file_len - heap_offset))
                    {
                        ret = -1;
                        break;
                    }

                    string only_name = Path.GetFileNameWithoutExtension(item_nameonly);
                    string only_ext = Path.GetExtension(item_nameonly);
                    string _item_nameonly = String.Empty;
                    if (only_name.Length > 0)
                    {
                        if (only_ext.Length > 0)
                            _item_nameonly = only_name + only_ext;
                        else
                            _item_nameonly = only_name;
                    }

                    if (_item_nameonly.Length > 0 && String.Compare(chunk_name, _item_nameonly) == 0)
                    {
                        ret = (int)item_sec_file_len;
                        xml_data = new byte[ret];
                        Array.Copy(file_data_out, heap_offset, xml_data, 0, ret);
                        break;
                    }
                    else
                    {
                        // Skips using the same padding as WriteContainer: a 100-byte entry gives
                        // 530 + 100 = 630, remainder 6, plus 10, so the next header is 640 bytes
                        // on; a length already on a multiple of 16 still gains a full 16.
                        const int MINLENSEC = 522 + 8;
                        int subChunkLen = MINLENSEC + (int)item_sec_file_len;
                        int rest = subChunkLen % 16;
                        subChunkLen += 16 - rest;
                        heap_offset = save_offset + subChunkLen;
                        if (subChunkLen > file_len)
                        {
                            ret = -1;
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        private static int getfilesize(string filename)
        {
            FileInfo info = new FileInfo(filename);
            return (int)info.Length;
        }

        /// <summary>
        /// Splits _file_list on '$' and handles its first counter paths, so counter must not exceed
        /// the path count. Missing paths get no section, yet counter is still written as the entry
        /// count; always returns 0.
        /// </summary>
        public static int WriteContainer(int counter, string _file_list, string out_file)
        {
            string[] files = _file_list.Split('$');

            const int MINLENSEC = 522 + 8;
            UInt64 all_section_len = 4;               // --> for counter
            for (int i = 0; i < counter; i++)
            {
                if (File.Exists(files[i]))
                {
                    int sectionlen = MINLENSEC + getfilesize(files[i]);    // store name (fullsize=522 unicode char) AND file size(UInt64)

                    int rest = sectionlen % 16;
                    sectionlen += 16 - rest;    // align to next 16 bit ("next 32 bit" in UWF)
                    all_section_len += (UInt64)sectionlen;
                }
            }

            if (all_section_len > 0)
            {
                byte[] file_data = new byte[all_section_len];
                int heap_offset = 4;
                Array.Copy(BitConverter.GetBytes(counter), 0, file_data, 0, 4);

                for (int i = 0; i < counter; i++)
                {
                    if (File.Exists(files[i]))
                    {
                        int save_offset = heap_offset;
                        UInt64 fsize = (UInt64)getfilesize(files[i]);
                        int sectionlen = MINLENSEC + getfilesize(files[i]);   // store name (fullsize=522 unicode char) AND file size(UInt64)
                        int rest = sectionlen % 16;
                        sectionlen += 16 - rest;    // align to next 32 bit ("next 32 bit" in UWF)
                        // store name (fullsize=522 unicode char)
                        char[] tchar_array = new char[2 * files[i].Length];
                        Utility.String2TCHAR(files[i], files[i].Length, ref tchar_array);
                        for (int index = 0; index < 2 * files[i].Length; index++)
                            file_data[heap_offset + index] = (byte)tchar_array[index];
                        heap_offset += 522;
                        // then write filelen (uint64 --> 8 bytes)
                        Array.Copy(BitConverter.GetBytes(fsize), 0, file_data, heap_offset, 8);
                        heap_offset += 8;
                        // ...and then the bytes
                        using (FileStream fileStream = new FileStream(files[i], FileMode.Open, FileAccess.Read))
                        {
                            if (fileStream != null)
                            {
                                BinaryReader vecReader = new BinaryReader(fileStream);
                                vecReader.Read(file_data, heap_offset, (int)fsize);
                                vecReader.Close();
                                fileStream.Close();
                            }
                        }
                        heap_offset = save_offset + sectionlen;

                        // Runs on the whole padded section once its bytes are in place,
                        // ForwardBits first, the reverse of ExtractData's order.
                        Utility.ForwardBits(file_data, save_offset, sectionlen);
                        Utility.ForwardBytes(file_data, save_offset, sectionlen);
                    }
                }

                // write file                
                using (FileStream fileStream = new FileStream(out_file, FileMode.Create, FileAccess.Write))
                {
                    if (fileStream != null)
                    {
                        BinaryWriter vecWriter = new BinaryWriter(fileStream);
                        vecWriter.Write(file_data, 0, (int)all_section_len);
                        vecWriter.Close();
                        fileStream.Close();
                    }
                }                
            }
            return 0;
        }
    }
}
