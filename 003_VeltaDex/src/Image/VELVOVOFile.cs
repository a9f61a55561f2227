/*
 * Reads and writes a raster file made of a text header of KEY=value lines, followed at headerSize
 * by one bit per dot for each color plane. A caller constructs it with a path, mode, access and
 * color names, then calls Open, which opens the stream and parses the header into fields. After
 * that it reads lines, writes lines or rewrites the header, then calls Dispose. Parsing keeps the
 * stored dot counts and DPI and scales the dot counts up when the stored DPI is 90, 45, 22 or 12.
 * ReadLine widens each stored row with the bit-replicating helpers, and WriteHeaderToFile divides
 * the counts back down.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace VeltaDex.Image
{
	/// <summary>
	/// Allows for reading and writing of VELVOVO image files.
	/// </summary>
	public class VELVOVOFile : IDisposable
	{
		/// <summary>
		/// Only records settings; no file is touched until Open. The default map names four planes,
		/// which sets the plane count that ReadLine and ReadNativeLine use to compute row offsets.
		/// </summary>
		public VELVOVOFile(string path, FileMode mode, FileAccess access)
		{
			this.FilePath = path;
			this.lowResFlag = false;
			this.fileMode = mode;
			this.fileAccess = access;
			this.colorMap = new ColorMap(new string[] { "cyan", "magenta", "yellow", "black" });
			this.previewOffset = 0;
			this.previewBlockSize = 0;
		}

		public VELVOVOFile(string path, FileMode mode, FileAccess access, ColorMap map)
			: this(path, mode, access)
		{
			// The chained constructor first builds the default four-color map; it is replaced
			// here, so the plane count and plane order come from the given map.
			colorMap = new ColorMap(map);
		}

		public VELVOVOFile(string path, FileMode mode, FileAccess access, string[] colors)
			: this(path, mode, access)
		{
			colorMap = new ColorMap(colors);
		}

		public VELVOVOFile(string path, FileMode mode, FileAccess access, List<string> colors)
			: this(path, mode, access)
		{
			colorMap = new ColorMap(colors);
		}

		#region IDisposable Members

		/// <summary>
		/// Closes the reader, writer and stream but leaves the fields set, so IsValid still reports
		/// true afterwards. Closing a BinaryReader or BinaryWriter also closes the FileStream under
		/// it, and FileStream accepts a repeated Close.
		/// </summary>
		public virtual void Dispose()
		{
			if (this.fileIn != null)
			{
				this.fileIn.Close();
			}

			if (this.fileOut != null)
			{
				this.fileOut.Close();
			}

			if (this.velvovoStream != null)
			{
				this.velvovoStream.Close();
			}
		}

		#endregion


		public virtual bool Open()
		{
			// FileShare.ReadWrite lets other handles read and write the same file while this one
			// is open. The access value decides which of the reader and writer exist, and each
			// later method checks the same value before using them.
			this.velvovoStream = new FileStream(this.filePath, this.fileMode, this.fileAccess, FileShare.ReadWrite);
			if ((this.fileAccess == FileAccess.Read) ||
				(this.fileAccess == FileAccess.ReadWrite))
			{
				this.fileIn = new BinaryReader(this.velvovoStream);
			}
			if ((this.fileAccess == FileAccess.Write) ||
				(this.fileAccess == FileAccess.ReadWrite))
			{
				this.fileOut = new BinaryWriter(this.velvovoStream);
			}
			// The result is false for a write-only file, since no header can be read, but the
			// stream stays open for writing. On an empty new file no tags are found, so the
			// version parses as -1 and the header size becomes 1024. The pre-version-2 defaults
			// then apply, and ReadHeaderFromFile raises the version to 5.
			return this.ReadHeaderFromFile();
		}

		protected virtual bool ReadHeaderFromFile()
		{
			ASCIIEncoding encode = new ASCIIEncoding();

			if ((this.fileAccess != FileAccess.Read) &&
				(this.fileAccess != FileAccess.ReadWrite))
			{
				return false;
			}

			this.velvovoStream.Seek(0, SeekOrigin.Begin);
			// ReadBytes returns fewer than 1024 bytes when the file is shorter, so a short or
			// empty file gives a short header string rather than an error. Bytes past the text,
			// such as padding or image data, are decoded too and are searched along with it.
			this.byteHeader = this.fileIn.ReadBytes(VELVOVOFile.MaximumHeaderSize);
			// ASCIIEncoding turns each byte above 0x7F into '?', so character positions match byte
			// positions.
			this.stringHeader = encode.GetString(this.byteHeader);
			this.ExtractHeaderInfo();
			// The version is raised to 5 only after ExtractHeaderInfo has chosen the header size
			// from the stored version, and only when that header size matches version 5, so the
			// image data offset stays valid after a later WriteHeaderToFile.
			if ((this.version < 5) && (this.headerSize != VELVOVOFile.Version1HeaderSize))
			{
				this.version = 5;
			}
			return true;
		}

		protected virtual void ExtractHeaderInfo()
		{
			this.imageName = this.ExtractString("IMAGE");
			this.version = this.ExtractFloat("VERSION");
			// The header size is fixed here from the stored version. Exactly 1 gives 512 bytes,
			// and any other value, including -1 for a missing tag, gives 1024. ReadLine,
			// ReadNativeLine and WriteLine all take it as the offset of the image data.
			if (this.version == 1)
			{
				this.headerSize = Version1HeaderSize;
			}
			else
			{
				this.headerSize = Version2HeaderSize;
			}

			// A missing tag reads as -1 through the Extract helpers, so absent dot counts or
			// inches become -1 rather than failing.
			this.hDots = this.ExtractLong("HDOTS");
			this.vDots = this.ExtractLong("VDOTS");
			this.hInches = this.ExtractFloat("HINCHES");
			this.vInches = this.ExtractFloat("VINCHES");
			this.fileType = this.ExtractLong("FILETYPE");

			if (this.version >= 2)
			{
				this.speed = this.ExtractInt("SPEED");
				this.numPasses = this.ExtractInt("PASSES");
				this.biDir = this.ExtractInt("BIDIR");
				if (this.version == 3)
				{
					// Version 3 derives DPI from the stored dots and inches instead of reading a
					// DPI tag. Convert.ToInt32 rounds the quotient, so HDOTS=1800 with HINCHES=20
					// gives 90.
					this.DPI = Convert.ToInt32(this.hDots / this.hInches);
				}
				else
				{
					this.DPI = this.ExtractInt("DPI");
				}
				this.justification = this.ExtractInt("JUSTIFY");
				this.mediaFeedCorrection = this.ExtractFloat("CORRECTION");
				this.mediaAccuracy = this.ExtractInt("ACCURACY");
				this.copies = this.ExtractLong("COPIES");

				// Each listed DPI below 180 maps to the factor that brings it back to 180, the
				// same on both axes: 90 gives 2, 45 gives 4, 22 gives 8 and 12 gives 16. Any other
				// value, such as 180 or -1 for a missing tag, leaves the image unscaled and not
				// low-resolution.
				switch (this.DPI)
				{
					case 180:
						this.lowResFlag = false;
						this.xScaleFactor = 1;
						this.yScaleFactor = 1;
						break;
					case 90:
						this.lowResFlag = true;
						this.xScaleFactor = 2;
						this.yScaleFactor = 2;
						break;
					case 45:
						this.lowResFlag = true;
						this.xScaleFactor = 4;
						this.yScaleFactor = 4;
						break;
					case 22:
						this.lowResFlag = true;
						this.xScaleFactor = 8;
						this.yScaleFactor = 8;
						break;
					case 12:
						this.lowResFlag = true;
						this.xScaleFactor = 16;
						this.yScaleFactor = 16;
						break;
					default:
						this.lowResFlag = false;
						this.xScaleFactor = 1;
						this.yScaleFactor = 1;
						break;
				}

				// The stored counts and DPI are kept before scaling. ReadLine and ReadNativeLine
				// size low-resolution rows from OrigHDots, and WriteHeaderToFile writes origDPI
				// back for low-resolution files.
				this.origHDots = this.hDots;
				this.origVDots = this.vDots;

				this.origDPI = this.DPI;

				// Every version except 3 reports 180 DPI from here on; version 3 keeps its derived
				// value even though its dots are scaled below.
				if (this.version != 3)
				{
					this.DPI = 180;
				}
				
				// For example, DPI=45 with HDOTS=500 and VDOTS=300 leaves OrigHDots at 500 and
				// gives hDots 2000 and vDots 1200.
				this.hDots = this.hDots * xScaleFactor;
				this.vDots = this.vDots * yScaleFactor;

				// For versions 2 and 3 these fields keep whatever they held, zero on a new object,
				// and WriteHeaderToFile still writes them.
				if (this.version >= 4)
				{
					//Version 4 and above
					this.panelControl = this.ExtractFloat("PANEL_CONTROL");
					this.printMargin = this.ExtractFloat("MARGIN");
					this.fireFrequency = this.ExtractInt("FIRE_FREQUENCY");
					this.mediaOffset = this.ExtractFloat("MEDIA_OFFSET");
					this.inkDensity = this.ExtractInt("INK_DENSITY");
					this.aEnable = this.ExtractInt("A_ENABLE");
					this.bEnable = this.ExtractInt("B_ENABLE");
					this.printMode = this.ExtractInt("PRINT_MODE");
				}
			}
			else
			{
				// Files older than version 2 carry no print settings, so fixed defaults are used.
				// The inches are recomputed from the dots at HDPI and VDPI, so 3629 horizontal
				// dots give about 10.0 inches. No scaling applies, so the stored and current dot
				// counts are equal.
				this.speed = 7;
				this.numPasses = 4;
				this.biDir = 1;
				this.DPI = 180;
				this.justification = 1;
				this.mediaFeedCorrection = -0.04;
				this.mediaAccuracy = 1;

				this.origHDots = this.hDots;
				this.origVDots = this.vDots;

				this.hInches = (double)this.hDots / VELVOVOFile.HDPI;
				this.vInches = (double)this.vDots / VELVOVOFile.VDPI;

				this.xScaleFactor = 1;
				this.yScaleFactor = 1;
			}

			//Calculate the bytes in the image, width/8 * height * 4 colors
			this.imageSizeBytes = (UInt64)this.hDots / 8 * (UInt64)this.vDots * 4;
		}

		/// <summary>
		/// Before the header is written, the inch sizes are recomputed from the current dot counts,
		/// so any inch values read from the file are replaced. Fields that were never read are
		/// written out as they are. A low-resolution file keeps its stored dot counts and DPI, so
		/// the next read scales it up again.
		/// </summary>
		public virtual bool WriteHeaderToFile()
		{
			string toWrite = "";

			if ((this.fileAccess != FileAccess.Write) &&
				(this.fileAccess != FileAccess.ReadWrite))
			{
				return false;
			}

			this.hInches = (double)this.hDots / VELVOVOFile.HDPI;
			this.vInches = (double)this.vDots / VELVOVOFile.VDPI;
			// The header is written from the start of the file over whatever is there.
			// BinaryWriter.Write(string) puts a length prefix before the text, and tag lookup
			// passes over it because it searches by name. Nothing pads the header out to
			// headerSize here; WriteLine fills the gap with zero bytes when the file ends before
			// it.
			this.velvovoStream.Seek(0, SeekOrigin.Begin);

			// Every tag is written whatever the version, while ExtractHeaderInfo later reads only
			// the tags that the stored version calls for.
			toWrite = toWrite + "VERSION=" + this.version + "\r\n";
			toWrite = toWrite + "IMAGE=" + this.imageName + "\r\n";
			toWrite = toWrite + "PANEL=" + this.panelControl + "\r\n";
			toWrite = toWrite + "HINCHES=" + this.hInches + "\r\n";
			toWrite = toWrite + "VINCHES=" + this.vInches + "\r\n";
			// Dividing by the scale factor writes the stored count back. For example, 2000 dots at
			// factor 2 are written as 1000, and a later read of this header scales them back to
			// 2000.
			toWrite = toWrite + "HDOTS=" + this.hDots / this.xScaleFactor + "\r\n";
			toWrite = toWrite + "VDOTS=" + this.vDots / this.yScaleFactor + "\r\n";
			toWrite = toWrite + "FILETYPE=" + this.fileType + "\r\n";
			toWrite = toWrite + "SPEED=" + this.speed + "\r\n";
			toWrite = toWrite + "PASSES=" + this.numPasses + "\r\n";
			toWrite = toWrite + "BIDIR=" + this.biDir + "\r\n";
			// A file that is not low-resolution writes the current DPI, which parsing sets to 180
			// for every version except 3.
			toWrite = toWrite + "DPI=" + (this.lowResFlag ? this.origDPI : this.DPI) + "\r\n";
			toWrite = toWrite + "JUSTIFY=" + this.justification + "\r\n";
			toWrite = toWrite + "CORRECTION=" + this.mediaFeedCorrection + "\r\n";
			toWrite = toWrite + "ACCURACY=" + this.mediaAccuracy + "\r\n";
			toWrite = toWrite + "COPIES=" + this.copies + "\r\n";

			toWrite = toWrite + "PANEL_CONTROL=" + this.panelControl + "\r\n";
			toWrite = toWrite + "MARGIN=" + this.printMargin + "\r\n";
			toWrite = toWrite + "FIRE_FREQUENCY=" + this.fireFrequency + "\r\n";
			toWrite = toWrite + "MEDIA_OFFSET=" + this.mediaOffset + "\r\n";
			toWrite = toWrite + "INK_DENSITY=" + this.inkDensity + "\r\n";
			toWrite = toWrite + "A_ENABLE=" + this.aEnable + "\r\n";
			toWrite = toWrite + "B_ENABLE=" + this.bEnable + "\r\n";
			toWrite = toWrite + "PRINT_MODE=" + this.printMode + "\r\n";
			
			//Write it all out.
			this.fileOut.Write(toWrite);
			this.fileOut.Flush();

			return true;
		}

		/// <summary>
		/// Only the header text is taken, and ExtractHeaderInfo re-derives every field from it,
		/// including header size and scale factors. The version raise in ReadHeaderFromFile is not
		/// repeated, so the copied stored version is kept. Fields that the copied version has no
		/// tags for keep their previous values on this object.
		/// </summary>
		public virtual void CopyHeader(VELVOVOFile toCopy)
		{
			this.stringHeader = toCopy.Header;
			this.ExtractHeaderInfo();
		}

		public virtual bool IsValid()
		{
			// True once Open has created the stream, whether or not a header was parsed.
			if (this.velvovoStream != null)
			{
				return true;
			}
			return false;
		}

		public virtual void GetImageSize(ref double horizontal, ref double vertical)
		{
			// These are the inches last parsed or last recomputed by WriteHeaderToFile, not values
			// derived from the current dots.
			horizontal = this.hInches;
			vertical = this.vInches;
		}

		public virtual int ReadLine(long lineNum, string color, ref byte[] readBuff, long max_wcount)
		{
			// The requested name is upper-cased and compared exactly with each map entry. An
			// unknown name returns 0 without reading; otherwise the entry's position in the map
			// becomes the plane index.
			foreach (string curColor in this.colorMap.Colors)
			{
				if (color.ToUpper() == curColor)
				{
					return this.ReadLine(lineNum, colorMap.Colors.IndexOf(curColor), ref readBuff, max_wcount);
				}
			}
			return 0;
		}

		public virtual int ReadLine(long lineNum, int color, ref byte[] readBuff, long max_wcount)
		{
			long bytesPerColorPlane = 0;
			byte[] origReadBuff;
			int ret = 0;
			long realLineNum = 0;

			long bytesPerLinePerColor = 0;
			long bytesPerLine = 0;
			long totalOffset = 0;

			// A write-only file reads nothing and returns 0.
			if ((this.fileAccess == FileAccess.Read) ||
				(this.fileAccess == FileAccess.ReadWrite))
			{
				//First calculate how many bytes we have per plane, rounding up.
				if (this.lowResFlag == false)
				{
					bytesPerColorPlane = this.hDots / 8L;
					if ((this.hDots % 8L) != 0)
					{
						bytesPerColorPlane++;
					}
				}
				else
				{
					// Low-resolution rows are stored at the unscaled width, so the byte count
					// comes from OrigHDots; for example, 1001 dots need 126 bytes.
					bytesPerColorPlane = this.OrigHDots / 8L;
					if ((this.OrigHDots % 8L) != 0)
					{
						bytesPerColorPlane++;
					}
				}

				//Now we calculate the proper offset for this color plane
				realLineNum = lineNum / yScaleFactor;
				// A row holds one plane per color back to back, so the offset is row × planeBytes
				// × colors + planeBytes × color. Take 126-byte planes, four colors, factor 2,
				// lineNum 7 and color 2. Row 3 starts at 1512, the plane at 1764, and a 1024-byte
				// header gives 2788.
				bytesPerLinePerColor = bytesPerColorPlane * this.colorMap.NumberOfColors;
				bytesPerLine = bytesPerLinePerColor * realLineNum;
				totalOffset = bytesPerLine + (bytesPerColorPlane * color);

				//Next, let's find the start of the image data
				UInt64 imageStart = (ulong)this.headerSize;

				//And now we can calculate the offset in the file we need to seek to.
				UInt64 finalOffset = (ulong)totalOffset + imageStart;
				// The clamp comes after the offset is computed, so it shortens the read without
				// moving it. max_wcount limits the bytes read from the file, not the expanded
				// output.
				if (bytesPerColorPlane > max_wcount)
				{
					bytesPerColorPlane = max_wcount;
				}
				if (bytesPerColorPlane < 0)
				{
					bytesPerColorPlane = 0;
				}

				//Create a temporary buffer to store incoming bytes into.
				origReadBuff = new byte[bytesPerColorPlane];

				//Seek to the proper position and read/expand the data
				this.velvovoStream.Seek((long)finalOffset, SeekOrigin.Begin);
				ret = fileIn.Read(origReadBuff, 0, (int)bytesPerColorPlane);
				// A short read, such as one past the end of the file, returns the byte count and
				// leaves readBuff untouched. A full read returns the count of stored bytes, not of
				// expanded bytes.
				if (ret != bytesPerColorPlane)
				{
					return ret;
				}

				// Expansion widens each stored bit by xScaleFactor into readBuff, which must start
				// zeroed because the helpers only set bits. Stored bytes that do not fit are
				// dropped. With factor 1, readBuff is replaced by the freshly read array.
				switch (this.xScaleFactor)
				{
					case 2:
						this.ByteExpanderx2(origReadBuff, readBuff);
						break;
					case 4:
						this.ByteExpanderx4(origReadBuff, readBuff);
						break;
					case 8:
						this.ByteExpanderx8(origReadBuff, readBuff);
						break;
					case 16:
						this.ByteExpanderx16(origReadBuff, readBuff);
						break;
					case 32:
						this.ByteExpanderx32(origReadBuff, readBuff);
						break;
					default:
						readBuff = origReadBuff;
						break;
				}
			}
			return ret;
		}

		public virtual void ReadNativeLine(int lineNum, int color, ref byte[] readBuff, long max_wcount)
		{
			long bytesPerColorPlane = 0;
			long realLineNum = 0;
			long bytesPerLinePerColor = 0;
			long bytesPerLine = 0;
			long totalOffset = 0;

			if ((this.fileAccess == FileAccess.Read) ||
				(this.fileAccess == FileAccess.ReadWrite))
			{
				//First calculate how many bytes we have per plane, rounding up.
				bytesPerColorPlane = this.OrigHDots / 8L;
				if ((this.OrigHDots % 8L) != 0)
				{
					bytesPerColorPlane++;
				}

				//Now we calculate the proper offset for this color plane
				realLineNum = lineNum / yScaleFactor;
				bytesPerLinePerColor = bytesPerColorPlane * this.colorMap.NumberOfColors;
				bytesPerLine = bytesPerLinePerColor * realLineNum;
				totalOffset = bytesPerLine + (bytesPerColorPlane * color);

				//Next, let's find the start of the image data
				long imageStart = this.headerSize;

				//And now we can calculate the offset in the file we need to seek to.
				long finalOffset = totalOffset + imageStart;

				//Seek to the proper position and read/expand the data
				this.velvovoStream.Seek(finalOffset, SeekOrigin.Begin);
				if (bytesPerColorPlane > max_wcount)
				{
					bytesPerColorPlane = max_wcount;
				}
				if (bytesPerColorPlane < 0)
				{
					bytesPerColorPlane = 0;
				}
				// ReadBytes allocates a new array and returns fewer bytes when the file ends
				// early, so readBuff's length shows how much was read. A write-only file leaves
				// readBuff unchanged.
				readBuff = this.fileIn.ReadBytes((int)bytesPerColorPlane);
			}
		}

		public virtual void WriteLine(int lineNum, List<byte[]> lineBufs)
		{
			if ((this.fileAccess == FileAccess.ReadWrite) ||
				(this.fileAccess == FileAccess.Write))
			{
				//We assume a headerSized offset to start our writes from.
				this.velvovoStream.Seek(0, SeekOrigin.End);
				// Zero bytes are appended only while the file ends before headerSize, so the first
				// write lands at the image start and later writes append. The buffers go out in
				// list order, which must match the plane order that ReadLine expects within each
				// row.
				while (this.velvovoStream.Position < (long)this.headerSize)
				{
					this.velvovoStream.WriteByte(0);
				}

				foreach (byte[] buff in lineBufs)
				{
					this.fileOut.Write(buff);
				}

				this.velvovoStream.Flush();
			}
		}

		public virtual void WriteNextLine(byte[] lineBuff)
		{
			if ((this.fileAccess == FileAccess.ReadWrite) ||
				(this.fileAccess == FileAccess.Write))
			{
				// Appends at the end with no padding, so the file must already reach headerSize
				// for the data to land where ReadLine looks.
				this.velvovoStream.Seek(0, SeekOrigin.End);
				this.fileOut.Write(lineBuff);
				this.fileOut.Flush();
			}
		}

		/// <summary>
		/// Image data offsets for version 1 and for every other version; ReadHeaderFromFile reads
		/// at most MaximumHeaderSize bytes of header text.
		/// </summary>
		static protected int Version1HeaderSize = 512; 
		static protected int Version2HeaderSize = 1024;
		static protected int MaximumHeaderSize = 1024; 

		/// <summary>
		/// Used only to turn dot counts into inches, for files older than version 2 and when a
		/// header is written.
		/// </summary>
		static protected double HDPI = 362.8571;             /* Horizontal resolution */
		static protected int VDPI = 185;         /* Vertical resolution */

		/// <summary>
		/// DPI here is the value after parsing, 180 for every version except 3, while the dot
		/// counts are the stored, unscaled ones.
		/// </summary>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append("Name: ");
			str.Append(this.imageName);
			str.AppendLine();
			str.Append("Version: ");
			str.Append(this.version);
			str.AppendLine();
			str.Append("DPI: ");
			str.Append(this.DPI);
			str.AppendLine();
			str.Append("hDots: ");
			str.Append(this.origHDots);
			str.AppendLine();
			str.Append("vDots: ");
			str.Append(this.origVDots);
			str.AppendLine();
			str.Append("hInches: ");
			str.Append(this.hInches);
			str.AppendLine();
			str.Append("vInches: ");
			str.Append(this.vInches);
			return str.ToString();
		}

		protected virtual string ExtractString(string toSearch)
		{
			// A value ends at the first of these control characters, so the CR of a CRLF line
			// ending stops it.
			char[] stops = new char[] { '\a', '\b', '\t', '\n', '\v', '\r', '\x10' };

			int startIndex;
			int endIndex;
			string ret;

			if (this.stringHeader != null)
			{
				//Find the index where the tag is in the string
				endIndex = this.stringHeader.IndexOf(toSearch);
				if (endIndex != -1)
				{
					//Find the first = sign after the tag index
					startIndex = this.stringHeader.IndexOf('=', endIndex);
					startIndex++; //Start at one after the =

					// If no stop character follows, IndexOfAny returns -1 and Substring throws
					// ArgumentOutOfRangeException, so a value that runs to the very end of the
					// text fails here.
					endIndex = this.stringHeader.IndexOfAny(stops, startIndex);
					ret = this.stringHeader.Substring(startIndex, endIndex - startIndex);
					return ret;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		protected virtual int ExtractInt(string toSearch)
		{
			string ret_str;
			int ret = -1;

			// A missing tag gives -1. Text that is not a number makes Convert throw
			// FormatException, and Convert parses with the current culture.
			ret_str = this.ExtractString(toSearch);
			if (ret_str != null)
			{
				ret = Convert.ToInt32(ret_str);
			}
			return ret;
		}

		protected virtual long ExtractLong(string toSearch)
		{
			string ret_str;
			long ret = -1;

			ret_str = this.ExtractString(toSearch);
			if (ret_str != null)
			{
				ret = Convert.ToInt64(ret_str);
			}
			return ret;
		}

		protected virtual double ExtractDouble(string toSearch)
		{
			string ret_str;
			double ret = -1;

			ret_str = this.ExtractString(toSearch);
			if (ret_str != null)
			{
				ret = Convert.ToDouble(ret_str);
			}
			return ret;
		}

		protected virtual float ExtractFloat(string toSearch)
		{
			string ret_str;
			float ret = -1;

			// Values pass through float precision, so a version such as 4.1 is held in the double
			// field as about 4.0999999. Whole numbers such as 1 to 5 compare exactly.
			ret_str = this.ExtractString(toSearch);
			if (ret_str != null)
			{
				ret = Convert.ToSingle(ret_str);
			}
			return ret;
		}

		#region byte tools
		protected virtual void ByteExpanderx2(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Each input byte fills two output bytes, each bit becoming a pair of bits, most
			// significant first, so 0xA0 gives 0xCC then 0x00. Bits are added with +=, so output
			// must start zeroed, and the loop stops as soon as output is full.
			for (int inDex = 0; inDex < input.Length; inDex++)
			{
				if (outDex >= output.Length)
				{
					break;
				}

				if ((input[inDex] & 0x80) != 0)
				{
					output[outDex] += 0xC0;
				}
				if ((input[inDex] & 0x40) != 0)
				{
					output[outDex] += 0x30;
				}
				if ((input[inDex] & 0x20) != 0)
				{
					output[outDex] += 0x0C;
				}
				if ((input[inDex] & 0x10) != 0)
				{
					output[outDex] += 0x03;
				}

				if ((outDex + 1) >= output.Length)
				{
					break;
				}

				if ((input[inDex] & 0x08) != 0)
				{
					output[outDex + 1] += 0xC0;
				}
				if ((input[inDex] & 0x04) != 0)
				{
					output[outDex + 1] += 0x30;
				}
				if ((input[inDex] & 0x02) != 0)
				{
					output[outDex + 1] += 0x0C;
				}
				if ((input[inDex] & 0x01) != 0)
				{
					output[outDex + 1] += 0x03;
				}

				outDex += 2;
			}
		}

		protected virtual void ByteExpanderx4(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Each bit becomes a nibble, so one input byte fills four output bytes: 0x81 gives
			// 0xF0, 0x00, 0x00, 0x0F. As in the x2 form, bits are added into output and the loop
			// stops when output is full.
			for (int inDex = 0; inDex < input.Length; inDex++)
			{
				if (outDex >= output.Length)
				{
					break;
				}

				if ((input[inDex] & 0x80) != 0)
				{
					output[outDex] += 0xF0;
				}
				if ((input[inDex] & 0x40) != 0)
				{
					output[outDex] += 0x0F;
				}

				if ((outDex + 1) >= output.Length)
				{
					break;
				}

				if ((input[inDex] & 0x20) != 0)
				{
					output[outDex + 1] += 0xF0;
				}
				if ((input[inDex] & 0x10) != 0)
				{
					output[outDex + 1] += 0x0F;
				}

				if ((outDex + 2) >= output.Length)
				{
					break;
				}

				if ((input[inDex] & 0x08) != 0)
				{
					output[outDex + 2] += 0xF0;
				}
				if ((input[inDex] & 0x04) != 0)
				{
					output[outDex + 2] += 0x0F;
				}

				if ((outDex + 3) >= output.Length)
				{
					break;
				}

				if ((input[inDex] & 0x02) != 0)
				{
					output[outDex + 3] += 0xF0;
				}
				if ((input[inDex] & 0x01) != 0)
				{
					output[outDex + 3] += 0x0F;
				}

				outDex += 4;
			}
		}

		protected virtual void ByteExpanderx8(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			for (int inDex = 0; inDex < input.Length; inDex++)
			{
				// Here bit 7 of each input byte maps to the first of its eight output bytes. Each
				// set bit sets a whole byte to 0xFF.
				for (int curBit = 0; curBit < 8; curBit++)
				{
					if ((outDex + curBit) >= output.Length)
					{
						break;
					}
					// Clear bits leave their byte as it was, so output must start zeroed.
					if ((input[inDex] & (1 << (7 - curBit))) != 0)
					{
						output[outDex + curBit] = 0xFF;
					}
				}
				outDex += 8;
			}
		}

		/// <summary>
		/// Each input byte covers 16 output bytes. A set bit fills its own two-byte slot, most
		/// significant bit first.
		/// </summary>
		protected virtual void ByteExpanderx16(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			for (int inDex = 0; inDex < input.Length; inDex++)
			{
				for (int curBit = 0; curBit < 8; curBit++)
				{
					// A slot whose first byte lies past the end stops this input byte; a slot cut
					// in half keeps only its first byte.
					if ((outDex + curBit * 2) >= output.Length)
					{
						break;
					}
					if ((input[inDex] & (1 << (7 - curBit))) != 0)
					{
						output[outDex + curBit * 2] = 0xFF;
						if ((outDex + curBit * 2 + 1) < output.Length)
						{
							output[outDex + curBit * 2 + 1] = 0xFF;
						}
					}
				}
				outDex += 16;
			}
		}

		/// <summary>
		/// Each input byte covers 32 output bytes. A set bit fills its own four-byte slot, most
		/// significant bit first.
		/// </summary>
		protected virtual void ByteExpanderx32(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			for (int inDex = 0; inDex < input.Length; inDex++)
			{
				for (int curBit = 0; curBit < 8; curBit++)
				{
					if ((outDex + curBit * 4) >= output.Length)
					{
						break;
					}
					if ((input[inDex] & (1 << (7 - curBit))) != 0)
					{
						// A slot cut off by the end of output is filled only up to its last byte.
						for (int extra = 0; extra < 4; extra++)
						{
							if ((outDex + curBit * 4 + extra) < output.Length)
							{
								output[outDex + curBit * 4 + extra] = 0xFF;
							}
						}
					}
				}
				outDex += 32;
			}
		}

		protected virtual void ByteCompressorx2(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Each pair of input bytes makes one output byte, and each 2-bit group sets one bit if
			// any of its bits is set, so 0xCC, 0x00 gives 0xA0. Output is added into and not
			// bounds-checked, so it must be zeroed and hold at least half the input, rounded up.
			for (int inDex = 0; inDex < input.Length; inDex = inDex + 2)
			{
				if ((input[inDex] & 0xC0) != 0)
				{
					output[outDex] += 0x80;
				}
				if ((input[inDex] & 0x30) != 0)
				{
					output[outDex] += 0x40;
				}
				if ((input[inDex] & 0x0C) != 0)
				{
					output[outDex] += 0x20;
				}
				if ((input[inDex] & 0x03) != 0)
				{
					output[outDex] += 0x10;
				}

				// A trailing odd byte fills only the high nibble of the last output byte.
				if ((inDex + 1) < input.Length)
				{
					if ((input[inDex + 1] & 0xC0) != 0)
					{
						output[outDex] += 0x08;
					}
					if ((input[inDex + 1] & 0x30) != 0)
					{
						output[outDex] += 0x04;
					}
					if ((input[inDex + 1] & 0x0C) != 0)
					{
						output[outDex] += 0x02;
					}
					if ((input[inDex + 1] & 0x03) != 0)
					{
						output[outDex] += 0x01;
					}
				}

				outDex++;
			}
		}

		protected virtual void ByteCompressorx4(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Four input bytes make one output byte, and each nibble gives one bit, so 0xF0, 0, 0,
			// 0x0F gives 0x81. Output must be zeroed and hold a quarter of the input, rounded up.
			for (int inDex = 0; inDex < input.Length; inDex = inDex + 4)
			{
				if ((input[inDex] & 0xF0) != 0)
				{
					output[outDex] += 0x80;
				}
				if ((input[inDex] & 0x0F) != 0)
				{
					output[outDex] += 0x40;
				}

				if ((inDex + 1) < input.Length)
				{
					if ((input[inDex + 1] & 0xF0) != 0)
					{
						output[outDex] += 0x20;
					}
					if ((input[inDex + 1] & 0x0F) != 0)
					{
						output[outDex] += 0x10;
					}

					if ((inDex + 2) < input.Length)
					{
						if ((input[inDex + 2] & 0xF0) != 0)
						{
							output[outDex] += 0x08;
						}
						if ((input[inDex + 2] & 0x0F) != 0)
						{
							output[outDex] += 0x04;
						}

						if ((inDex + 3) < input.Length)
						{
							if ((input[inDex + 3] & 0xF0) != 0)
							{
								output[outDex] += 0x02;
							}
							if ((input[inDex + 3] & 0x0F) != 0)
							{
								output[outDex] += 0x01;
							}
						}
					}
				}

				outDex++;
			}
		}

		protected virtual void ByteCompressorx8(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Eight input bytes make one output byte, and any nonzero byte sets its bit; a short
			// last group leaves the missing bits clear. Output must be zeroed and hold an eighth
			// of the input, rounded up.
			for (int inDex = 0; inDex < input.Length; inDex += 8)
			{
				for (int curBit = 0; curBit < 8; curBit++)
				{
					if (((inDex + curBit) < input.Length) &&
						((input[inDex + curBit] & 0xFF) != 0))
					{
						output[outDex] += (byte)(1 << (7 - curBit));
					}
				}
				outDex++;
			}
		}

		/// <summary>
		/// A bit is set when either byte of its own pair of input bytes is nonzero, most
		/// significant bit first. Pairs that run past the end of the input are skipped.
		/// </summary>
		protected virtual void ByteCompressorx16(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Output needs one zeroed byte for every 16 input bytes, rounded up.
			for (int inDex = 0; inDex < input.Length; inDex += 16)
			{
				for (int curBit = 0; curBit < 8; curBit++)
				{
					if ((inDex + curBit * 2 + 1) < input.Length)
					{
						if (((input[inDex + curBit * 2] & 0xFF) != 0) ||
							((input[inDex + curBit * 2 + 1] & 0xFF) != 0))
						{
							output[outDex] += (byte)(1 << (7 - curBit));
						}
					}
				}
				outDex++;
			}

		}

		/// <summary>
		/// A bit is set when any byte of its own group of four input bytes is nonzero, most
		/// significant bit first. A group of four that runs past the end of the input is skipped
		/// entirely.
		/// </summary>
		protected virtual void ByteCompressorx32(byte[] input, byte[] output)
		{
			int outDex = 0;

			if (input == null)
			{
				throw new ArgumentNullException("input", "The input array cannot be null.");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output", "The output array cannot be null.");
			}

			// Output needs one zeroed byte for every 32 input bytes, rounded up.
			for (int inDex = 0; inDex < input.Length; inDex += 32)
			{
				for (int curBit = 0; curBit < 8; curBit++)
				{
					if ((inDex + curBit * 4 + 3) < input.Length)
					{
						if (((input[inDex + curBit * 4] & 0xFF) != 0) ||
							((input[inDex + curBit * 4 + 1] & 0xFF) != 0) ||
							((input[inDex + curBit * 4 + 2] & 0xFF) != 0) ||
							((input[inDex + curBit * 4 + 3] & 0xFF) != 0))
						{
							output[outDex] += (byte)(1 << (7 - curBit));
						}
					}
				}
				outDex++;
			}

		}
		#endregion

		#region Properties
		/// <summary>
		/// Replacing the map changes the plane count and plane order used by later reads, not the
		/// header.
		/// </summary>
		public virtual ColorMap ColorMap
		{
			get { return this.colorMap; }
			set { this.colorMap = value; }
		}

		/// <summary>
		/// The scaled width, up to 16 times the stored count for low-resolution files.
		/// WriteHeaderToFile writes it divided by the x scale factor, and ReadLine sizes rows from
		/// it when the file is not low-resolution.
		/// </summary>
		public virtual long HorizontalDots
		{
			get { return this.hDots; }
			set { this.hDots = value; }
		}

		public virtual long VerticalDots
		{
			get { return this.vDots; }
			set { this.vDots = value; }
		}

		/// <summary>
		/// The stored width, used by low-resolution and native reads; setting it moves their row
		/// offsets.
		/// </summary>
		public virtual long OrigHDots
		{
			get { return this.origHDots; }
			set { this.origHDots = value; }
		}

		public virtual long OrigVDots
		{
			get { return this.origVDots; }
			set { this.origVDots = value; }
		}

		/// <summary>
		/// Written to the header only when the file is not low-resolution; otherwise OrigDPI is
		/// written.
		/// </summary>
		public virtual int DotsPerInch
		{
			get { return this.DPI; }
			set { this.DPI = value; }
		}

		public virtual int OrigDPI
		{
			get { return this.origDPI; }
			set { this.origDPI = value; }
		}

		public virtual string ImageName
		{
			get { return this.imageName; }
			set { this.imageName = value; }
		}

		public virtual string FilePath
		{
			get { return this.filePath; }
			set { this.filePath = value; }
		}

		/// <summary>
		/// The decoded text as read by ReadHeaderFromFile or taken by CopyHeader; it does not
		/// follow later field changes.
		/// </summary>
		public virtual string Header
		{
			get { return this.stringHeader; }
		}

		/// <summary>
		/// Setting it changes only what WriteHeaderToFile writes, since header size and scale
		/// factors are fixed when the header is parsed.
		/// </summary>
		public virtual double Version
		{
			get { return this.version; }
			set { this.version = value; }
		}

		public virtual double HInches
		{
			get { return this.hInches; }
		}

		public virtual double VInches
		{
			get { return this.vInches; }
		}

		/// <summary>
		/// Set only by ExtractHeaderInfo from the scaled dots, with the width divided down to whole
		/// bytes and a fixed four planes: 2000 by 1200 dots give 250 × 1200 × 4 = 1,200,000. It
		/// does not follow later changes to the dot counts.
		/// </summary>
		public virtual UInt64 ImageSizeBytes
		{
			get { return this.imageSizeBytes; }
		}

		#endregion

		#region Protected Members
		/// <summary>
		/// Leaves every field at its default, with no color map and both scale factors at 1; reads
		/// dereference the map, so it has to be set first.
		/// </summary>
		protected VELVOVOFile()
		{
		}

		protected BinaryReader fileIn;
		protected BinaryWriter fileOut;
		protected FileStream velvovoStream;
		protected FileMode fileMode;
		protected FileAccess fileAccess;

		protected byte[] byteHeader;
		protected string stringHeader;
		protected string filePath;
		protected string imageName;

		protected double hInches;			/* Horizontal inches */
		protected double vInches;			/* Vertical inches */
		protected double mediaFeedCorrection;
		protected double printMargin;
		protected double mediaOffset;

		protected double version;
		protected Int64 origHDots;
		protected Int64 origVDots;
		protected Int64 hDots;				/* horiz Dots */
		protected Int64 vDots;/* vert Dots */
		protected Int64 fileType;
		protected Int64 copies;
		/// <summary>
		/// Offset of the first image byte, 512 or 1024, set by ExtractHeaderInfo.
		/// </summary>
		protected Int64 headerSize;
		protected Int64 previewOffset;
		protected Int64 previewBlockSize;

		protected float panelControl;
		protected int DPI;
		protected int origDPI;
		protected int speed;				/* Speed of printing */
		protected int numPasses;			/* Number of Passes */
		protected int biDir;
		protected int justification;
		protected int mediaAccuracy;
		protected int fireFrequency;
		protected int inkDensity;
		protected int aEnable;
		protected int bEnable;
		protected int printMode;

		/// <summary>
		/// How many output dots each stored dot becomes, across and down. The two stay equal, and
		/// in this class only ExtractHeaderInfo changes them.
		/// </summary>
		protected int xScaleFactor = 1;
		protected int yScaleFactor = 1;

		protected UInt64 imageSizeBytes;

		/// <summary>
		/// True when the stored DPI was 90, 45, 22 or 12. It switches ReadLine to the stored width
		/// and makes the header keep the stored DPI.
		/// </summary>
		protected bool lowResFlag;

		protected ColorMap colorMap;
		#endregion
	}
}
