// Stand-in for the LZMA SDK's SevenZipHelper, which no registry here serves: it holds only the
// member the Wikipedia reader calls, and hands the decoding on to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	public static class SevenZipHelper
	{
		/// <summary>
		/// Unpacks a stream in the .lzma layout: 5 property bytes, an 8-byte little-endian
		/// unpacked size (all bits set when unknown, then the end marker closes the data), then
		/// the packed data. A known size is read exactly, whether an end marker follows or not.
		/// </summary>
		public static byte[] Decompress(byte[] inputBytes)
		{
			byte[]				AProperties	= new byte[5];
			Array.Copy(inputBytes, AProperties, 5);
			long				lOutSize	= BitConverter.ToInt64(inputBytes, 5);

			using (LzmaStream ALzma = new LzmaStream(AProperties, new MemoryStream(inputBytes, 13, inputBytes.Length - 13), -1, -1))
			{
				if (lOutSize < 0)
				{
					MemoryStream	AOutput		= new MemoryStream();
					ALzma.CopyTo(AOutput);
					return AOutput.ToArray();
				}

				byte[]			AResult		= new byte[lOutSize];
				int				iRead		= 0;
				int				iCount;
				while (iRead < lOutSize && (iCount = ALzma.Read(AResult, iRead, (int)lOutSize - iRead)) > 0)
				{
					iRead		+= iCount;
				}
				return AResult;
			}
		}
	}
}
