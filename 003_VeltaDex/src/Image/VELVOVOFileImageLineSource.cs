using System;
using System.IO;
using System.Drawing;

using VeltaDex.Global;

namespace VeltaDex.Image
{
    public class VELVOVOFileImageLineSource : ImageLineSource
    {
        #region protected

        protected byte[][] tempLines;

        // The source file
        protected VELVOVOFile3 sourceFile;
        #endregion


        public VELVOVOFileImageLineSource(string file, bool isMaskFile)
        {
            fileName = file;
            this.isMaskFile = isMaskFile;
            // 200 dpi until Open copies the file's own values.
            vDotsPerInch = 200.0;

        }// constructor

        public VELVOVOFileImageLineSource(string file, bool isMaskFile, ColorMap map)
        {
            fileName = file;
            colorMap = new ColorMap(map);
            vDotsPerInch = 200.0;
            this.isMaskFile = isMaskFile;
        }

        /// <summary>
        /// A null file throws NullReferenceException after clearing fileName and colorMap.
        /// </summary>
        public VELVOVOFileImageLineSource(VELVOVOFile3 file, bool isMaskFile)
        {
            if (file == null)
            {
                fileName = null;
                colorMap = null;
                throw new NullReferenceException();
            } 
            sourceFile = file;
            this.isMaskFile = isMaskFile;
            
        }// constructor

        #region Helper functions

        /**************************************************************
         * Method: OpenFile                                           *
         * Description: Opens the file for reading                    *
         **************************************************************/
        protected bool OpenFile()
        {

            // if this object is in an open state
            if (this.opened == true)
            {
                return true;               
            }// if

            // if we were provided a file
            if ((sourceFile == null) && (fileName != null))
            {
                // create it
                sourceFile = new VELVOVOFile3(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // Only this branch marks the source opened, so a file given to the constructor is
                // checked again on every call.
                if (sourceFile.Open() == false)
                {
                    // handle error and exit
                    sourceFile.Dispose();
                    opened = false;
                    return false;
                }
                else
                {
                    if (sourceFile.IsValid() == false)
                    {
                       opened = false;
                       return false;
                    }

                    opened = true;
                }
                

            }
            else if ((sourceFile != null) && (!sourceFile.IsValid())) // A provided file which is not valid
            {
                // A given file that is not yet valid is opened here.
                if (sourceFile.Open() == false)
                {
                    // handle error and exit
                    sourceFile.Dispose();
                    opened = false;
                    return false;
                }          
            }

            // An invalid file is disposed even when the caller supplied it. With neither a file
            // nor a name, sourceFile is null here and this throws.
            if (sourceFile.IsValid() == false)
            {
               sourceFile.Dispose();
               opened = false;
               return false;
            }// if

            return true;
        }// OpenFile()
        #endregion

        /**********************************************************
         * Methods: Open() Dispose()                              *
         * Description: opens/closes the VELVOVO image file.          *
         *             Load header and preview image.             *
         *             Allocate the line read buffers.            * 
         **********************************************************/

        /* Open the file for reading and allocate the line buffers */
        public override bool Open()
        {
            // First check if already opened
            if (opened == true)
            {
                return true;
            }// if 

            // The source may have open this file already
            if (OpenFile() != true)
            {
                return false;// exit with error message
            }// if

            /* The file was opened successfully, populate the image information */
            filePath = fileName;
            // filePath stays null for a file given directly.
            colorMap = sourceFile.ColorMap;
            vDots = sourceFile.VerticalDots;
            hDots = sourceFile.HorizontalDots;
            hDotsPerInch = sourceFile.HorizontalDotsPerInch;
            vDotsPerInch = sourceFile.VerticalDotsPerInch;
            bpp = sourceFile.BitsPerPixel;
            // ReadNextLine requires every plane read to return exactly this many bytes.
            hBytes = (int)sourceFile.LineLengthBytes;

            // One buffer per color, reused for every line.
            tempLines = new byte[colorMap.NumberOfColors][];
            for (int i = 0; i < colorMap.NumberOfColors; i++)
            {
                tempLines[i] = new byte[hBytes];
            }// for

            if (sourceFile.Preview != null)
            {
                // This shares the file's bitmap rather than copying it.
                preview = sourceFile.Preview;
            }
            
            sourceSizeBytes = sourceFile.ImageSizeBytes;

            return true;
        }// Open()

        public override void Dispose()
        {
            
            if (sourceFile != null)
            {
                sourceFile.Dispose();
            }

            if (preview != null)
            {
                // When Open copied it, this is the same bitmap as sourceFile.Preview, so that one
                // is disposed too.
                preview.Dispose();
            }

            opened = false;
        }// Dispose()
        #region IO Funcitons

        /**********************************************************
         * Method: ReadNextLine                                   *
         * Description: Reads a line at the current file position *
         * Assume that Open() was invoked.                        *
         *********************************************************/

        /* Read the next line from the file */
        public override bool ReadNextLine(out ImageLine imageLine)
        {

            int  bytes_read = 0;
            imageLine = new ImageLine();


            imageLine.LineColorMap = colorMap;
            imageLine.LineLength = hBytes;
            // LineNumber is taken before a mask wraps, so it can equal or exceed vDots.
            imageLine.LineNumber = lineIndex;

            if (isMaskFile == true)
            {
                // A mask repeats vertically: past its last line, reading restarts at 0.
                if (lineIndex >= vDots)
                {
                   lineIndex = 0;
                }
            }
            else
            {
              if ((lineIndex >= sourceFile.VerticalDots) || (lineIndex < 0))
              {
                  return false;
              }// if
            }// if

            for (int i = 0; i < tempLines.Length; i++)
            {
                bytes_read = this.sourceFile.ReadLine(lineIndex, i, ref tempLines[i], (long)hBytes);
                // Any plane returning a count other than hBytes fails the line, and lineIndex does
                // not advance.
                if (bytes_read != imageLine.LineLength)
                {
                    return false;
                }
            }// for
            
            imageLine.FillLine(fileName, lineIndex, colorMap, ref tempLines);

            // advance the buffer and update the index
            lineIndex++;

            return true;
        }// ReadNextLine()

        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            // Moves the position, then reads. On success the next ReadNextLine continues from
            // lineNumber + 1.
            lineIndex = lineNumber;
            bool result = ReadNextLine(out imageLine);
            
            return result;
        }// ReadLine()

        public override bool ReadLine(long lineNumber, out ImageLine imageLine)
        {
            lineIndex = lineNumber;
            bool result = ReadNextLine(out imageLine);
            
            return result;
        }// ReadLine()


        public override ColorMap GetColorMap()
        {
            return colorMap;
        }

        #endregion

        public override string Header
        {
            get
            {
                return this.sourceFile.Header;
            }
        }
    }// class VELVOVOFileImageLineSource
}
