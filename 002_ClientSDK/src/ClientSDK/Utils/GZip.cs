/*
 * Gzip-compresses a string's UTF-8 bytes with Ionic.Zlib and Base64-encodes the result; Decompress
 * reverses exactly that, so it expects Compress output.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zlib;

namespace ClientSDK.Utils
{
	public static class GZip
	{
		public static string Compress(string data)
		{
			MemoryStream memoryStream = new MemoryStream();
			GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress);
			StreamWriter streamWriter = new StreamWriter(gzipStream, Encoding.UTF8);
			streamWriter.Write(data);
			// Closing the writer closes the GZipStream, which writes the gzip trailer, and only
			// then is the buffer read; MemoryStream.ToArray still works after the stream is
			// closed.
			streamWriter.Close();
			return Convert.ToBase64String(memoryStream.ToArray());
		}

		public static string Decompress(string data)
		{
			byte[] buffer = Convert.FromBase64String(data);
			GZipStream gzipStream = new GZipStream(new MemoryStream(buffer), CompressionMode.Decompress);
			StreamReader streamReader = new StreamReader(gzipStream, Encoding.UTF8);
			return streamReader.ReadToEnd();
		}
	}
}
