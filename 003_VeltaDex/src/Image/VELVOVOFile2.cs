/*
 * Extends the base image file with a low-resolution preview Bitmap kept in a fixed block between
 * the header and the line data for version 6.0 and later. Reading the header sets the block layout
 * (offset 1024, 524288 bytes) and then loads the preview. Writing the header raises older versions
 * to 6.0 so that the block always exists. ReadLine and ReadNativeLine skip past previewBlockSize,
 * and the append methods pad up to the block's end, so they rely on the layout set by the header
 * methods. CreateImagePreview samples every ink plane through ReadLine, shrinks each row and
 * paints it into the Bitmap that WriteImagePreview saves as BMP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace VeltaDex.Image
{
     // VELVOVOFile2 adds the capability to write/read an image preview.
    public partial class VELVOVOFile2 : VELVOVOFile, IDisposable
    {
        /// <summary>
        /// Cached preview: WriteImagePreview builds it when it is null, CreateImagePreview disposes
        /// and replaces any old one, and Preview returns it as is.
        /// </summary>
        protected Bitmap imagePreview;

        protected VELVOVOFile2() { }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access)
            : base(path, mode, access)
        { 
           
        }// constructor

        /// <summary>
        /// The three-argument constructor runs first, and then colorMap is replaced by a new
        /// ColorMap built from the given map.
        /// </summary>
        public VELVOVOFile2(string path, FileMode mode, FileAccess access, ColorMap map)
            : this(path, mode, access)
        {
            colorMap = new ColorMap(map);
        }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access, string[] colors)
            : this(path, mode, access)
        {
            colorMap = new ColorMap(colors);
        }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access, List<string> colors)
            : this(path, mode, access)
        {
            colorMap = new ColorMap(colors);
        }


        /// <summary>
        /// Closes the underlying stream only if one was created.
        /// </summary>
        public override void Dispose()
        {
            if (velvovoStream != null)
            {
                velvovoStream.Close();
            }
        }

        protected override bool ReadHeaderFromFile()
        {
            bool status = base.ReadHeaderFromFile();

            // The block layout is set for any 6.0+ header even if the base read failed, but the
            // preview is read only after a successful read.
            if (version >= 6.0)
            {
                previewOffset = 1024;
                previewBlockSize = 8192 * 64;
            }

            if (version >= 6.0 && status == true)
            {
                ReadImagePreview();
            }// if

            return status;
        } // ReadHeaderFromFile()


        public override bool WriteHeaderToFile()
        {
            // Older files are raised to 6.0 with the matching header size, so the header always
            // written describes a file with a preview block.
            if (version < 6.0)
            {
                version = 6.0;
                headerSize = Version2HeaderSize ;

            }//if

            previewOffset = 1024;
            previewBlockSize = 8192 * 64;

            return base.WriteHeaderToFile();
        }

        public virtual bool WriteImagePreview()
        {

            if (imagePreview == null)
            {
                CreateImagePreview();
            }// if

            // Zeroes the whole 524288-byte block before rewinding and saving, so no bytes from a
            // larger earlier preview remain after the end of the new BMP.
            velvovoStream.Seek(previewOffset, System.IO.SeekOrigin.Begin);

            // clear the preview
            for (long i = 0; i < previewBlockSize; i++)
            {
                velvovoStream.WriteByte(0);
            }// for
            
            // write the image
            velvovoStream.Seek(previewOffset, System.IO.SeekOrigin.Begin);
            imagePreview.Save(velvovoStream, ImageFormat.Bmp);
  

            return true;

        }// WriteImagePreview

        // Create a low res Bitmap for preview purposes.
        protected virtual void CreateImagePreview()
        {
            // x/y_byte_size are the row and column counts in bytes at one bit per dot; the filters
            // are the sampling steps that shrink those bytes to the preview size.
            int x_byte_size, x_filter;
            int image_height = 0;
            int y_byte_size, y_filter;
            int bmp_line = 0;

            // The longer image side maps to 64 sampled bytes, and each one later spans 8 pixels,
            // so the long side of the preview is 512 pixels.
            int bmp_res_factor = 64; // 1/64 resolution

            if (imagePreview != null)
            {
                imagePreview.Dispose();
                imagePreview = null;
            }

            // Allocate x_byte_size bytes for reading in line segments
            x_byte_size = (int)HorizontalDots / 8;
            // Rounds up to whole bytes, so 4001 dots becomes 501 bytes.
            if (HorizontalDots % 8 != 0)
            {
                x_byte_size++;
            }// if

            y_byte_size = (int)VerticalDots / 8;
            if (VerticalDots % 8 != 0)
            {
                y_byte_size++;
            }// if
           
            byte[] cyan_lines = new byte[x_byte_size];
            byte[] magenta_lines = new byte[x_byte_size];
            byte[] yellow_lines = new byte[x_byte_size];
            byte[] black_lines = new byte[x_byte_size];

            // Allocate temporary line storage for compression
            byte[] cyan_line = new byte[bmp_res_factor];
            byte[] magenta_line = new byte[bmp_res_factor];
            byte[] yellow_line = new byte[bmp_res_factor];
            byte[] black_line = new byte[bmp_res_factor];

            double xyratio;
            int scaledy, scaledx;

            // Keeps the aspect ratio. For example, 4000x2000 dots gives xyratio 2, so scaledx=64
            // and scaledy=32, and the Bitmap is 512x256.
            if (HorizontalDots >= VerticalDots)
            {
                xyratio = (double)HorizontalDots / (double)VerticalDots;

                scaledx = bmp_res_factor;
                scaledy = (int)Math.Floor(scaledx / xyratio);
            }
            else
            {
                xyratio = (double)VerticalDots / (double)HorizontalDots;

                scaledy = bmp_res_factor;
                scaledx = (int)Math.Floor(scaledy / xyratio);
            }

            // These determine the pixel skip when
            // compressing the scan lines for the preview
            x_filter = (int)Math.Floor((double)x_byte_size / (double)scaledx);
            // In the 4000x2000 case, x_filter=floor(500/64)=7 keeps every 7th byte of a row, and
            // y_filter=floor(250/32)=7 samples every 7th image row.
            y_filter = (int)Math.Floor((double)y_byte_size / (double)scaledy);

            imagePreview = new Bitmap(scaledx*8, scaledy * 8, PixelFormat.Format16bppRgb555);


            // Stops at whichever comes first, the end of the image rows or the last preview row.
            // In the 4000x2000 case the image allows 286 sampled rows, so the 256-row Bitmap ends
            // the loop.
            for (long line = 0;
                (line < VerticalDots) && (image_height < VerticalDots) && 
                (bmp_line < imagePreview.Height);
                line++)
            {

                // Cleared on every pass so that a short read leaves zeros, not bytes from the
                // previously sampled row.
                for (int i = 0; i < x_byte_size; i++)
                {
                    cyan_lines[i] = 0;
                    magenta_lines[i] = 0;
                    yellow_lines[i] = 0;
                    black_lines[i] = 0;
                }// for

                // get 4 colors
                ReadLine(image_height, 0, ref cyan_lines, (long)x_byte_size);
                // Planes 0 to 3 are read for the same image row image_height, which is an index
                // into the full image and grows by y_filter for each preview row.
                ReadLine(image_height, 1, ref magenta_lines, (long)x_byte_size);
                ReadLine(image_height, 2, ref yellow_lines, (long)x_byte_size);
                ReadLine(image_height, 3, ref black_lines, (long)x_byte_size);

                // Compress the lines
                CompressLine(cyan_lines, cyan_line, x_filter);
                CompressLine(magenta_lines, magenta_line,x_filter);
                CompressLine(yellow_lines, yellow_line,x_filter);
                CompressLine(black_lines, black_line,x_filter);
                
                // the expanded colors
                UpdateBMP(ConvertImageLine(cyan_line, magenta_line, yellow_line, black_line, bmp_res_factor),
                           bmp_line);
                           
                // Each pass writes one preview row, after ConvertImageLine has turned the four
                // compressed rows into the RGBVector array that UpdateBMP paints.
                bmp_line++;
                
                image_height += y_filter;
            }

        }// CreateImagePreview()

        /// <summary>
        /// Copies line[0], line[skip], line[2*skip], and so on into compress until either array
        /// runs out. With skip 7, compress[1] comes from line[7]; with skip 0, every slot gets
        /// line[0].
        /// </summary>
        private void CompressLine(byte[] line, byte[] compress, int skip)
        {

            int j;
            int k = 0;
            for (j = 0; (j < line.Length) && (k < compress.Length); k++, j += skip)
            {
                compress[k] = line[j];
            }
        }

        /// <summary>
        /// Paints at most Width pixels of the given row; any component outside 0–255 makes
        /// Color.FromArgb throw ArgumentException.
        /// </summary>
        private void UpdateBMP(RGBVector[] line, int lineNumber)
        {
            for (int i = 0; (i < line.Length) && (i < imagePreview.Width); i++)
            {
                imagePreview.SetPixel(i, lineNumber, Color.FromArgb(line[i].R, line[i].G, line[i].B));
            }
        } // UpdateBMP()

        // Will read a single line of the header file.
        public override int ReadLine(long lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            // Returns the byte count after expansion, or a smaller raw count if the read came up
            // short. It returns 0 and leaves readBuff untouched when the file was not opened for
            // reading.
            int byte_read_count = 0;
            byte[] raw_line;
            long jetLineBytes, fileLineSkip, lineStartOffset, nColors, lineRelStartOffset;

            lineRelStartOffset = 0;
            lineStartOffset = 0;
            fileLineSkip = 0;

            if ((fileAccess == FileAccess.Read) || (fileAccess == FileAccess.ReadWrite))
            {
                // In low-res mode the size of a row on disk comes from the original dot width, not
                // from the current hDots.
                if (lowResFlag == true)
                {
                    jetLineBytes = OrigHDots / 8;
                    if (OrigHDots % 8 != 0)
                    {
                        jetLineBytes++;
                    }
                }
                else
                {
                    jetLineBytes = hDots / 8;
                    if (hDots % 8 != 0)
                    {
                        jetLineBytes++;
                    }
                }//if
                
                // Determine the byte offset relative to the start of the line information
                // to account for yFilterFactor and # of colors
                lineRelStartOffset = lineNum / yScaleFactor;
                // Rows store every colour plane one after another. With 500 bytes per plane, 4
                // colours, lineNum 10, yScaleFactor 1 and color 2, the skip is 2000*10+500*2=21000
                // bytes past the header and, for 6.0+, the preview block.
                nColors = jetLineBytes * colorMap.NumberOfColors;
                fileLineSkip = (nColors) * lineRelStartOffset + jetLineBytes * color;

                if (version >= 6.0)
                {
                    lineStartOffset = headerSize + previewBlockSize + fileLineSkip;
                }
                else
                {
                    lineStartOffset = headerSize + fileLineSkip;
                }

                // Check for max length
                if (jetLineBytes > max_wcount) jetLineBytes = max_wcount;
                // The row is clamped to the caller's limit, and a negative limit becomes an empty
                // read.
                if (jetLineBytes < 0) jetLineBytes = 0;
                raw_line = new byte[jetLineBytes];


                velvovoStream.Seek(lineStartOffset, SeekOrigin.Begin);

                byte_read_count = fileIn.Read(raw_line, 0, (int)jetLineBytes);

               
                // A short read returns the raw count before any expansion and leaves readBuff
                // unchanged.
                if (byte_read_count != jetLineBytes)
                    return byte_read_count;


                // For factors 2 to 32 the count is multiplied and the expander fills the caller's
                // buffer; for any other factor the ref parameter points at raw_line itself, so the
                // caller's array is replaced.
                switch (xScaleFactor)
                {
                    case 2:
                        byte_read_count *= 2;
                        ByteExpanderx2(raw_line, readBuff);
                        break;
                    case 4:
                        byte_read_count *= 4;
                        ByteExpanderx4(raw_line, readBuff);
                        break;
                    case 8:
                        byte_read_count *= 8;
                        ByteExpanderx8(raw_line, readBuff);
                        break;
                    case 16:
                        byte_read_count *= 16;
                        ByteExpanderx16(raw_line, readBuff);
                        break;
                    case 32:
                        byte_read_count *= 32;
                        ByteExpanderx32(raw_line, readBuff);
                        break;
                    default:
                        readBuff = raw_line;
                        break;
                }// switch
            }// if

            return byte_read_count;

        }// ReadLine

        /// <summary>
        /// Uses the same offset arithmetic as ReadLine, but always sizes the row from OrigHDots,
        /// does no expansion, and replaces readBuff with the array from ReadBytes. If the file is
        /// not readable, readBuff is left unchanged.
        /// </summary>
        public override void ReadNativeLine(int lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            long jetLineBytes, lineRelStartOffset;
            long lineStartOffset = 0, nColors = 0, fileLineSkip = 0;

            lineRelStartOffset = 0;
            fileLineSkip = 0;
                    
            if ((fileAccess == FileAccess.Read) || (fileAccess == FileAccess.ReadWrite))
            {
                jetLineBytes = OrigHDots / 8;
                if (OrigHDots % 8 != 0)
                {
                    jetLineBytes++;
                }

                // Determine the byte offset relative to the start of the line information
                // to account for yFilterFactor and # of colors
                lineRelStartOffset = lineNum / yScaleFactor;
                nColors = jetLineBytes * colorMap.NumberOfColors;
                fileLineSkip = (nColors) * lineRelStartOffset + jetLineBytes * color;

                if (version >= 6)
                {
                    lineStartOffset = headerSize + previewBlockSize + fileLineSkip;
                }
                else
                {
                    lineStartOffset = headerSize + fileLineSkip;
                }


                velvovoStream.Seek(lineStartOffset, SeekOrigin.Begin);

                // Check for max length
                if (jetLineBytes > max_wcount) jetLineBytes = max_wcount;
                readBuff = fileIn.ReadBytes((int)jetLineBytes);
            }// if
           
       }// ReadNativeLine

       /// <summary>
       /// Appends every buffer in lineBufs in order at the end of the file. It first zero-pads the
       /// file to previewOffset + previewBlockSize (1024 + 524288 = 525312 bytes), so no line data
       /// lands inside the preview block.
       /// </summary>
       public override void WriteLine(int lineNum, List<byte[]> lineBufs)
       {
            if ((fileAccess == FileAccess.ReadWrite) || (fileAccess == FileAccess.Write))
            {
                // Go to end of the file
                velvovoStream.Seek(0, SeekOrigin.End);

                // Resize the file with zeros if necessary
                while (velvovoStream.Position < previewBlockSize + previewOffset)
                {
                    // Pads one byte at a time and only runs while the file is shorter than the end
                    // of the block, so later calls append directly.
                    velvovoStream.WriteByte(0);
                }// while


                foreach(byte[] buff in lineBufs)
                {
                    fileOut.Write(buff);
                }// foreach

                velvovoStream.Flush();

            }// if

        }// WriteLine


       /// <summary>
       /// Single-buffer version of WriteLine with the same padding rule, writing and flushing
       /// through fileOut.
       /// </summary>
       public override void WriteNextLine(byte[] lineBuff)
       {
            if ((fileAccess == FileAccess.ReadWrite) || (fileAccess == FileAccess.Write))
            {
                // Go to end of the file
                velvovoStream.Seek(0, SeekOrigin.End);

                // Resize the file with zeros if necessary
                while (velvovoStream.Position < previewBlockSize + previewOffset)
                {
                    fileOut.Write((byte)0);
                }

                fileOut.Write(lineBuff);
                fileOut.Flush();
            }// if

        }// WriteNextLine

        // accessor methods
        public virtual Bitmap Preview
        { 
            // Returns the cached Bitmap object itself, which may be null, so disposing it through
            // a caller also affects this file's preview.
            get
            { 
                return imagePreview; 
            } 
        }


    }// class VELVOVOFile2
}// namespace VeltaDex.Image
