/*
 * Gzip and gunzip extension methods for byte arrays and UTF-8 strings, all done in memory with
 * Ionic.Zlib streams.
 */
using System.Text;
using System.IO;
using Ionic.Zlib;

public static class CompressionHelper {
  public static byte[] Gzip (this byte[] rawData) {
    using (var ms = new MemoryStream()) {
      // leaveOpen keeps ms usable after the gzip stream is disposed. Disposing it flushes the
      // final block, so ToArray must come after the inner using.
      using (var gzip = new GZipStream(ms, CompressionMode.Compress, true)) {
        gzip.Write(rawData, 0, rawData.Length);
      }
      return ms.ToArray();
    }
  }

  public static byte[] Gzip (this string o) {
    var bytes = System.Text.Encoding.UTF8.GetBytes(o);
    return bytes.Gzip();
  }

  public static byte [] Gunzip ( this byte [] gzip ) {
    using (var gZip = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress)) {

      byte [] buffer = new byte [ 4096 ];
      using (MemoryStream ms = new MemoryStream()) {
      
        int size = 0;

        do {
          // Reads 4096-byte chunks until Read returns 0, so output of any size is collected.
          size = gZip.Read(buffer, 0, 4096);

          if (size > 0) {
            ms.Write(buffer, 0, size);
          }
        } while (size > 0);

        return ms.ToArray();
      }
    }
  } 

  public static string GunzipString ( this byte [] gzip ) {
    return System.Text.Encoding.UTF8.GetString(gzip.Gunzip());  
  }
}
