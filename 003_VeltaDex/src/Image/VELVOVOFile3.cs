/*
 * Reads and writes an image file whose header is an XML fragment at a start offset in the stream,
 * followed by a preview block and then raw line data for each color. ReadHeaderFromFile copies the
 * header element into headerText. ExtractHeaderInfo queries that text with XPath and passes the
 * colormap, copies, printmode and media subtrees to their own parsers. Every value is stored
 * through SetVariableFromHeader, which falls back to a default. When the stream does not start
 * with an element, or parsing throws, the inherited header logic takes over. WriteHeaderToFile
 * zero-fills the header area and writes the XML back, and WriteNextLine appends one buffer per
 * color.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.XPath; 

using VeltaDex.Global;

namespace VeltaDex.Image
{
    public class VELVOVOFile3 : VELVOVOFile2, IDisposable
    {
        // only instance vars new to this class
        #region protected vars
        protected XmlReaderSettings headerReaderSettings;
        protected XmlWriter headerWriter;
        protected XmlWriterSettings headerWriterSettings;

        /// <summary>
        /// Set from the printmode subtree and written back under the same element names, so these
        /// values survive a read and write cycle.
        /// </summary>
        protected int printModePasses;
        /// <summary>
        /// Derived in ReadHeaderFromFile as 8 / bpp: 1 bpp gives 8 pixels per byte, 2 gives 4 and 4
        /// gives 2.
        /// </summary>
        protected int pixelsPerByte;
        /// <summary>
        /// Byte length of one color's line, rounded up to whole bytes.
        /// </summary>
        protected long hBytesPerLine;
        /// <summary>
        /// Stream position of the header, so an image can sit after other data in the same file.
        /// </summary>
        protected long startOffset;

        // header vars
        protected double hDpi, vDpi;
        protected double hCopyGap, vCopyGap;
        protected double xOffset, yOffset;
        protected double mediaWidth, mediaHeight, mediaThickness;
        protected double printModeHDpi, printModeVDpi;
        protected int printModeInterleave;
        /// <summary>
        /// Matches the fallback in ExtractPrintMode, where any direction other than "bidirectional"
        /// becomes unidirectional.
        /// </summary>
        protected PrintDirection printModeDirection = PrintDirection.Unidirectional;       
        
        protected string extrasXml;
        protected string headerText;

        protected bool testPrint = false;

        /// <summary>
        /// A header without bitsperpixel also yields 1, through the default in ExtractHeaderInfo.
        /// </summary>
        protected int bpp = 1;
        protected int hCopies = 1;
        protected int vCopies = 1;
        #endregion

        #region constructors
        public VELVOVOFile3(string path, FileMode mode, FileAccess access)
            : this(path, mode, access, 0)
        { }

        public VELVOVOFile3(string path, FileMode mode, FileAccess access, long fileStartOffset)
            : base(path, mode, access)
        {
            // Multiplying by zero leaves no preview block; previewOffset then sits 8192 * 3 =
            // 24576 bytes past startOffset, the same as headerSize, so with an offset of 1000 the
            // preview starts at 25576.
            previewBlockSize *= 0; // 0 pixel preview
            startOffset = fileStartOffset;
            previewOffset = startOffset + 8192 * 3;
            headerSize = 1024 * 24;

        }// constructors

        public VELVOVOFile3(string path, FileMode mode, FileAccess access, ColorMap map)
            : this(path, mode, access, map, 0)
        { }

        /// <summary>
        /// Only startOffset is set here; headerSize and previewOffset are assigned in
        /// ReadHeaderFromFile when the header turns out to be XML.
        /// </summary>
        public VELVOVOFile3(string path, FileMode mode, FileAccess access, ColorMap map, long fileStartOffset)
            : base(path, mode, access, map)
        {
            startOffset = fileStartOffset;
        }
        #endregion

        #region header functions
        protected override bool ReadHeaderFromFile()
        {
            bool ok = true;
            
            // The XML reader starts at the stream's current position, so the seek must come first
            // for headers stored at a nonzero offset.
            velvovoStream.Seek(startOffset, System.IO.SeekOrigin.Begin);
            headerReaderSettings = new XmlReaderSettings();
            // Fragment conformance is needed because the header has no XML declaration and is
            // followed by binary data rather than a document end.
            headerReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
            headerReaderSettings.IgnoreWhitespace = true;
            headerReaderSettings.IgnoreComments = true;
            headerReaderSettings.CheckCharacters = false;

            XmlReader headerReader = XmlReader.Create(velvovoStream, headerReaderSettings);

            try
            {
                // If the bytes at startOffset are not markup, this either lands on a non-element
                // node, which sends control to the base reader, or throws, which sends it to the
                // catch block.
                headerReader.MoveToContent();

                if (headerReader.NodeType == XmlNodeType.Element)
                {
                    // XML headers always take a fixed 24 KB with no preview, so the preview offset
                    // and the image data begin right after the header.
                    headerSize = 1024 * 24;
                    previewBlockSize = 0;

                    previewOffset = startOffset + headerSize;

                    // get the entire header subtree (ie excluding following image data).
                    // if we read the entire node, some kind of pointer wrapped due to buffering in the reader.
                    XmlReader subtreeReader = headerReader.ReadSubtree();
                    subtreeReader.MoveToContent();
                    // The outer XML, tags included, is kept as a string so ExtractHeaderInfo can
                    // parse it independently of the stream.
                    headerText = subtreeReader.ReadOuterXml();

                    ExtractHeaderInfo();
                    // Negative dot counts mark the result as failed, but the preview is still
                    // read.
                    if (hDots < 0 || vDots < 0)
                    {
                        ok = false;
                    }
                    ReadImagePreview();
                }
                else
                {
                    ok = base.ReadHeaderFromFile();
                }

                // For example, bpp 2 and hDots 1001 give pixelsPerByte 4 and hBytesPerLine (1001 +
                // 3) / 4 = 251.
                pixelsPerByte = 8 / this.bpp;
                hBytesPerLine = (hDots + this.pixelsPerByte - 1) / this.pixelsPerByte;
            }
            catch (Exception)
            {
                // The older format is only tried when the header is at the start of the stream;
                // for an offset header any parse error simply returns false.
                if (startOffset == 0)
                {
                    ok = base.ReadHeaderFromFile();

                    pixelsPerByte = 8 / this.bpp;
                    // In this path, the line length comes from origHDots and is then multiplied by
                    // xScaleFactor instead of being taken from hDots.
                    this.hBytesPerLine = (this.origHDots + this.pixelsPerByte - 1) / this.pixelsPerByte;
                    this.hBytesPerLine = this.hBytesPerLine * xScaleFactor;
                }
                else
                {
                    ok = false;
                }
            }
            finally
            {
                // XmlReaderSettings.CloseInput defaults to false, so closing the reader leaves
                // velvovoStream open for the data reads that follow.
                headerReader.Close();
            }

            // Total size is header plus preview plus one line per color per row: with a 24576-byte
            // header, no preview, 251 bytes per line, 100 rows and 4 colors, it is 24576 + 251 *
            // 100 * 4 = 124976.
            this.imageSizeBytes = (ulong)(this.headerSize + this.previewBlockSize) + (ulong)(this.hBytesPerLine * this.vDots) * (ulong)this.colorMap.NumberOfColors;

            return ok;

        }// ReadHeaderFromFile()

        // parse header variables from xml
        protected override void ExtractHeaderInfo()
        {
            // Any exception here, including the missing-colormap exception thrown below, discards
            // the XML parse and falls back to the inherited parser and fixed dpi values.
            try
            {
                XPathDocument headerXml = new XPathDocument(new StringReader(headerText));
                XPathNavigator headerQuery = headerXml.CreateNavigator();

                // "//" matches the first such element anywhere in the header; the top-level hdpi
                // and vdpi are written before the printmode ones, so these queries pick up the
                // image resolution and not the print mode resolution.
                SetVariableFromHeader(ref imageName, "", headerQuery.SelectSingleNode("//imagename"));
                SetVariableFromHeader(ref version, 7.0, headerQuery.SelectSingleNode("//version"));
                SetVariableFromHeader(ref hDots, 0, headerQuery.SelectSingleNode("//hdots"));
                SetVariableFromHeader(ref vDots, 0, headerQuery.SelectSingleNode("//vdots"));
                SetVariableFromHeader(ref hDpi, 0.0, headerQuery.SelectSingleNode("//hdpi"));
                SetVariableFromHeader(ref vDpi, 0.0, headerQuery.SelectSingleNode("//vdpi"));
                SetVariableFromHeader(ref xOffset, 0.0, headerQuery.SelectSingleNode("//xoffset"));
                SetVariableFromHeader(ref yOffset, 0.0, headerQuery.SelectSingleNode("//yoffset"));
                SetVariableFromHeader(ref this.bpp, 1, headerQuery.SelectSingleNode("//bitsperpixel"));
                SetVariableFromHeader(ref this.testPrint, false, headerQuery.SelectSingleNode("//testprint"));
                // A value of 3 is widened to 4 because 8 / 3 would truncate to 2 pixels per byte
                // and give wrong line lengths.
                if (this.bpp == 3) { this.bpp = 4; }
                
                // This replaces the 0 that ReadHeaderFromFile set just before; a header without
                // previewsize falls back to 524288.
                SetVariableFromHeader(ref previewBlockSize, (long)524288, headerQuery.SelectSingleNode("//previewsize"));

                // extract the subtree xml
                string colorMapXml = GetHeaderSubtree(headerQuery.SelectSingleNode("//colormap"));

                // A colormap is required, since imageSizeBytes and WriteNextLine both depend on
                // its colors.
                if (colorMapXml.Length > 0)
                {
                    ExtractColorMap(colorMapXml);
                }
                else
                {
                    throw new System.Xml.XmlException("No colormap was specified.");
                }

                // extract the copy data
                string copiesXml = GetHeaderSubtree(headerQuery.SelectSingleNode("//copies"));
                // Copies, printmode and media are optional; when a subtree is absent, its fields
                // keep whatever values they already held.
                if (copiesXml.Length > 0)
                {
                    ExtractCopies(copiesXml);
                }

                // extract the print mode
                string printmodeXml = GetHeaderSubtree(headerQuery.SelectSingleNode("//printmode"));
                if (printmodeXml.Length > 0)
                {
                    ExtractPrintMode(printmodeXml);
                }

                // extract the extras xml
                extrasXml = GetHeaderSubtree(headerQuery.SelectSingleNode("//extras"));

                string mediaxml = GetHeaderSubtree(headerQuery.SelectSingleNode("//media"));
                if (mediaxml.Length > 0)
                {
                    ExtractMediaData(mediaxml);
                }

            }
            catch (Exception)
            {
                // catch all... resort to the older header
                base.ExtractHeaderInfo() ;

                // The fallback has no vertical resolution of its own, so hDpi comes from
                // DotsPerInch and vDpi from the VELVOVOFile.VDPI constant.
                hDpi = DotsPerInch;
                vDpi = VELVOVOFile.VDPI;
            }// try
        }// ExtractHeaderInfo()

        /// <summary>
        /// ValueAs converts the node's text to T. A missing node (null navigator) or unconvertible
        /// text, such as "abc" for an int, lands in the catch and stores defaultValue. Callers in
        /// this class ignore the returned flag.
        /// </summary>
        protected bool SetVariableFromHeader<T>(ref T variable, T defaultValue, XPathNavigator xPathExpression)
        {
            bool success;
            try
            {
               variable = (T)xPathExpression.ValueAs(typeof(T));
               success = true;
            }
            catch 
            {
                variable = defaultValue;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// OuterXml keeps the wrapping element, so each sub-parser receives a complete element such
        /// as the whole colormap element rather than just its children.
        /// </summary>
        protected string GetHeaderSubtree(XPathNavigator xPathExpression)
        {
            if ((xPathExpression != null))
            {
                return xPathExpression.OuterXml;
            }
            return "";
        }

        protected virtual void ExtractColorMap(string colorMapXml)
        {
            // This reuses the settings created in ReadHeaderFromFile; IgnoreWhitespace there
            // matters, because a whitespace node between colors would end the loop below.
            XmlReader colorMapReader = XmlReader.Create(new StringReader(colorMapXml), this.headerReaderSettings);
            colorMapReader.MoveToContent();
            // MoveToContent lands on the colormap element and Read steps to its first child.
            colorMapReader.Read();

            // reset the color map
            colorMap = new ColorMap();
            // ReadElementContentAsString moves past each end tag to the next sibling, so the loop
            // stops at the colormap end tag. An empty colormap leaves zero colors.
            while (colorMapReader.NodeType == XmlNodeType.Element)
            {
                // Colors are lowercased and kept in file order, and that order fixes the order of
                // color buffers in WriteNextLine and in the written header.
                colorMap.Colors.Add(colorMapReader.ReadElementContentAsString().ToLower());
            }
        }

        protected virtual void ExtractPrintMode(string printModeXml)
        {
            XPathDocument printModeDoc = new XPathDocument(new StringReader(printModeXml));
            XPathNavigator printModeNav = printModeDoc.CreateNavigator();
            string tmpStr = "";

            // These queries run on the printmode subtree alone, so "//hdpi" here finds the print
            // mode resolution and not the top-level one.
            SetVariableFromHeader(ref printModePasses, 1, printModeNav.SelectSingleNode("//passes"));
            SetVariableFromHeader(ref printModeHDpi, 180.0, printModeNav.SelectSingleNode("//hdpi"));
            SetVariableFromHeader(ref printModeVDpi, 180.0, printModeNav.SelectSingleNode("//vdpi"));
            SetVariableFromHeader(ref tmpStr, "unidirectional", printModeNav.SelectSingleNode("//direction"));
            SetVariableFromHeader(ref printModeInterleave, 1, printModeNav.SelectSingleNode("//interleave"));

            // The comparison ignores case, so "Bidirectional" also selects bidirectional printing.
            if (tmpStr.ToLower() == "bidirectional") 
            {
				printModeDirection = PrintDirection.Bidirectional;
			} 
            else 
            {
				printModeDirection = PrintDirection.Unidirectional;
			}

        }// ExtractPrintMode()


        protected virtual void ExtractMediaData(string mediaXml)
        {
            XPathDocument mediaDoc= new XPathDocument(new StringReader(mediaXml));
            XPathNavigator mediaNav = mediaDoc.CreateNavigator();

            // A media element with a missing child stores -1.0 for it, while a header with no
            // media element leaves all three fields at 0.
            SetVariableFromHeader(ref mediaWidth, -1.0, mediaNav.SelectSingleNode("//mediawidth"));
            SetVariableFromHeader(ref mediaHeight, -1.0, mediaNav.SelectSingleNode("//mediaheight"));
            SetVariableFromHeader(ref mediaThickness, -1.0, mediaNav.SelectSingleNode("//mediathickness"));

        }// ExtractMediaData()

        protected virtual void ExtractCopies(string copiesXml)
        {
            XPathDocument copiesDoc = new XPathDocument(new StringReader(copiesXml));
            XPathNavigator copiesNav = copiesDoc.CreateNavigator();

            // Missing copy values fall back to one copy in each direction with no gap.
            SetVariableFromHeader(ref hCopies, 1, copiesNav.SelectSingleNode("//hcopies"));
            SetVariableFromHeader(ref vCopies, 1, copiesNav.SelectSingleNode("//vcopies"));
            SetVariableFromHeader(ref hCopyGap, 0.0, copiesNav.SelectSingleNode("//hcopygap"));
            SetVariableFromHeader(ref vCopyGap, 0.0, copiesNav.SelectSingleNode("//vcopygap"));
            
        }// ExtractCopies()

        // if you overwrite the header, you are going to have to overwrite the previews as well.
        public override bool WriteHeaderToFile()
        {

            // Headers with a version below 7 are written in the older format; a header read
            // without a version element gets 7.0 and so uses the XML path.
            if (version < 7) return base.WriteHeaderToFile();

            // clear the header
            velvovoStream.Seek(startOffset, System.IO.SeekOrigin.Begin);
            // Zero-filling the whole header area, one byte at a time, keeps bytes from a longer
            // earlier header out of the new one.
            for (int i = 0; i < headerSize; i++)
            {
                velvovoStream.WriteByte(0);
            }// for

            velvovoStream.Seek(startOffset, System.IO.SeekOrigin.Begin);
            headerWriterSettings = new XmlWriterSettings();
            // No XML declaration is written, so the header begins with the header element that
            // ReadHeaderFromFile checks for.
            headerWriterSettings.ConformanceLevel = ConformanceLevel.Auto;
            headerWriterSettings.Indent = true;
            headerWriterSettings.OmitXmlDeclaration = true;

            headerWriter = XmlWriter.Create(velvovoStream, headerWriterSettings);
            // The XML must fit within headerSize bytes, 24576 here; anything longer extends into
            // the bytes that follow the header.
            headerWriter.WriteStartElement("header");
            if ((imageName != null) && (imageName != ""))
            {
                headerWriter.WriteElementString("imagename", imageName);
            }

            // XmlConvert writes numbers and booleans in a culture-independent form that ValueAs
            // can parse back.
            headerWriter.WriteElementString("version", XmlConvert.ToString(version));
            headerWriter.WriteElementString("hdots", hDots.ToString());
            headerWriter.WriteElementString("vdots", vDots.ToString());
            headerWriter.WriteElementString("hdpi", XmlConvert.ToString(hDpi));
            headerWriter.WriteElementString("vdpi", XmlConvert.ToString(vDpi));
            headerWriter.WriteElementString("xoffset", XmlConvert.ToString(xOffset));
            headerWriter.WriteElementString("yoffset", XmlConvert.ToString(yOffset));
            headerWriter.WriteStartElement("copies");
            headerWriter.WriteElementString("hcopies", hCopies.ToString());
            headerWriter.WriteElementString("vcopies", vCopies.ToString());
            headerWriter.WriteElementString("hcopygap", XmlConvert.ToString(hCopyGap));
            headerWriter.WriteElementString("vcopygap", XmlConvert.ToString(vCopyGap));
            headerWriter.WriteEndElement();

            headerWriter.WriteElementString("bitsperpixel", bpp.ToString());
            headerWriter.WriteElementString("testprint", XmlConvert.ToString(testPrint));
            // A header without it reads back with the default 512 KB preview.
            headerWriter.WriteElementString("previewsize", previewBlockSize.ToString());
            headerWriter.WriteStartElement("colormap");
            // Colors are written in colormap order, which ExtractColorMap restores on read.
            foreach (string color in colorMap.Colors)
            {
                headerWriter.WriteElementString("color", color);
            }// foreach
            headerWriter.WriteEndElement(); //colormap

           
            headerWriter.WriteStartElement("printmode");
            headerWriter.WriteElementString("passes", printModePasses.ToString());
            headerWriter.WriteElementString("hdpi", XmlConvert.ToString(printModeHDpi));
            headerWriter.WriteElementString("vdpi", XmlConvert.ToString(printModeVDpi));
            headerWriter.WriteElementString("interleave", printModeInterleave.ToString());
            if (printModeDirection == PrintDirection.Unidirectional)
            {
                headerWriter.WriteElementString("direction", "unidirectional");
            }
            else
            {
                headerWriter.WriteElementString("direction", "bidirectional");
            }
            headerWriter.WriteEndElement(); // printmode
                        
            headerWriter.WriteEndElement(); // header
            // The XML writer is flushed before the stream so its buffered text reaches
            // velvovoStream before that stream is flushed.
            headerWriter.Flush();
            velvovoStream.Flush();

            return true;
        }// WriteHeaderToFile

        /// <summary>
        /// Only files opened with write access are changed; in read-only mode the call does
        /// nothing.
        /// </summary>
        public void WriteNextLine(ImageLine line)
        {
            if ((fileAccess == FileAccess.ReadWrite) || (fileAccess == FileAccess.Write))
            {
                // Go to end of the file
                this.velvovoStream.Seek(0, SeekOrigin.End);
                ColorLine newLine;
                
                // One buffer per color is written in colormap order; with colors c, m, y, k a row
                // becomes four consecutive LineData blocks.
                foreach (string key in this.colorMap.Colors)
                {
                    newLine = line.GetColorLine(key);
                    this.fileOut.Write(newLine.LineData);
                }
                this.velvovoStream.Flush();
            }// if
        }// WriteNextLine
        #endregion

        /// <summary>
        /// The inch values divide dots by dpi as doubles: 1440 dots at 720 dpi gives 2, and 0 dpi
        /// gives Infinity or NaN.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("Name: ");
            output.Append(imageName);
            output.AppendLine();
            output.Append("Version: ");
            output.Append(version);
            output.AppendLine();
            output.Append("hDPI: ");
            output.Append(hDpi);
            output.AppendLine();
            output.Append("vDPI: ");
            output.Append(vDpi);
            output.AppendLine();
            output.Append("hDots: ");
            output.Append(hDots);
            output.AppendLine();
            output.Append("vDots: ");
            output.Append(vDots);
            output.AppendLine();
            output.Append("hInches: ");
            output.Append(hDots / hDpi);
            output.AppendLine();
            output.Append("vInches: ");
            output.Append(vDots / vDpi);
            return output.ToString();
        }

        #region properties

        /// <summary>
        /// The setter only changes what WriteHeaderToFile writes; pixelsPerByte and LineLengthBytes
        /// are recomputed only in ReadHeaderFromFile.
        /// </summary>
        public int BitsPerPixel
        {
            get { return bpp; }
            set { bpp = value; }
        }

        /// <summary>
        /// The byte length of one color's line, as computed when the header was read.
        /// </summary>
        public long LineLengthBytes
        {
            get { return hBytesPerLine; }
        }

        public int HorizontalCopies
        {
            get { return hCopies; }
            set { hCopies = value; }
        }
        public int VerticalCopies
        {
            get { return vCopies; }
            set { vCopies = value; }
        }
       
        public double HorizontalCopyGap
        {
            get { return hCopyGap; }
            set { hCopyGap = value; }
        }

        public double VerticalCopyGap
        {
            get { return vCopyGap; }
            set { vCopyGap = value; }
        }
        public double HorizontalDotsPerInch
        {
            get { return hDpi; }
            set { hDpi = value; }
        }

        public double VerticalDotsPerInch
        {
            get { return vDpi; }
            set { vDpi = value; }
        }

        public double XOffset
        {
            get { return xOffset; }
            set { xOffset = value; }
        }

        public double YOffset
        {
            get { return yOffset; }
            set { yOffset = value; }
        }

        /// <summary>
        /// The media values are read-only and come only from the header's media element.
        /// </summary>
        public double MediaWidth
        {
            get { return mediaWidth; }
        }

        public double MediaHeight
        {
            get { return mediaHeight; }
        }

        public double MediaThickness
        {
            get { return mediaThickness; }
        }

        public int PrintModePasses
        {
            get { return printModePasses; }
            set { printModePasses = value; }
        }

        public double PrintModeHorizontalDpi
        {
            get { return printModeHDpi; }
            set { printModeHDpi = value; }
        }
        public double PrintModeVerticalDpi
        {
            get { return printModeVDpi; }
            set { printModeVDpi = value; }
        }

        public PrintDirection PrintModeDirection
        {
            get { return printModeDirection; }
            set { printModeDirection = value; }
        }

        public int PrintModeInterleave
        {
            get { return printModeInterleave; }
            set { printModeInterleave = value; }
        }

        //accessor methods
        public long FileOffset
        {
            // The value passed to the constructor, which locates the header in the stream.
            get { return startOffset; }
        }

        /// <summary>
        /// Written with XmlConvert as "true" or "false", which ValueAs reads back into the flag.
        /// </summary>
        public bool TestPrint
        {
            get { return this.testPrint; }
            set { this.testPrint = value; }
        }
        
        #endregion
    }
}
