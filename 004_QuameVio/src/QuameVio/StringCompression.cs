/*
 * Converts strings to and from GZip-compressed UTF-8 bytes in memory, using a shared 4096-byte
 * copy loop between streams.
 */
using System;
using System.IO;
using System.Text;
using Unity.IO.Compression;

namespace QuameVio
{
    public class StringCompression
    {
        static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            // Read returns 0 only at end of stream, so this copies chunk by chunk until the source
            // is exhausted.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        public static Byte[] Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The GZip stream is disposed before ToArray, so its final block is flushed into
                // mso. ToArray still works on a closed MemoryStream.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        public static String Unzip(byte[] bytes)
        {
            try
            {
                using (var msi = new MemoryStream(bytes))
                using (var mso = new MemoryStream())
                {
                    using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                    {
                        CopyTo(gs, mso);
                    }

                    return Encoding.UTF8.GetString(mso.ToArray());
                }
            }
            catch (Exception e)
            {
                // Any failure, such as input that is not GZip data, is logged and returns null
                // instead of throwing.
                LogIt.Error("Compression", "Received exception " + e + ": " +  e.Message + " when trying to decompress.");
                return null;
            }
        }
    }
}
