using System;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Text;
using System.Collections.Generic;


namespace VeltaDex.Image {

    /// <summary>
    /// Class that represents VELVOVO multi-file format
    /// </summary>
    public partial class VELVOVOMultifile: IDisposable {

        /// <summary>
        /// The path to the file.
        /// </summary>
        protected string filePath;        
        /// <summary>
        /// The name of the image.
        /// </summary>
        protected string imageName;
        /// <summary>
        /// The VELVOVO version.
        /// </summary>
        protected double version;
        /// <summary>
        /// The horizontal width of the image in inches.
        /// </summary>
        protected double hInches;
        /// <summary>
        /// The vertical width of the image in inches.
        /// </summary>
        protected double vInches;
        /// <summary>
        /// Horizontal offset in inches.
        /// </summary>
        protected double xOffset;
        /// <summary>
        /// Vertical offset in inches.
        /// </summary>
        protected double yOffset;
        /// <summary>
        /// Gap size between horizontal copies in inches.
        /// </summary>
        protected double hCopyGap;
        /// <summary>
        /// Gap size between vertical copies in inches.
        /// </summary>
        protected double vCopyGap;
        /// <summary>
        /// The width of the print media in inches.
        /// </summary>
        protected double mediaWidth;
        /// <summary>
        /// The height of the print media in inches.
        /// </summary>
        protected double mediaHeight;
        /// <summary>
        /// The thickness of the print media in inches.
        /// </summary>
        protected double mediaThickness;
        /// <summary>
        /// The number of individual images bundled in this print file.
        /// </summary>
        protected int imageCount;
        /// <summary>
        /// Number of horizontal copies.
        /// </summary>
        protected int hCopies;
        /// <summary>
        /// Number of vertical copies.
        /// </summary>
        protected int vCopies;
        /// <summary>
        /// The size of the first image offset.
        /// </summary>
        protected long firstImageOffset;
        /// <summary>
        /// Global preview size in bytes.
        /// </summary>
        protected long globalPreviewSize;
        /// <summary>
        /// Global preview image.
        /// </summary>
        protected Bitmap globalPreview;
        /// <summary>
        /// Is this a test print?
        /// </summary>
        protected bool testPrint;
        /// <summary>
        /// Is this object open?
        /// </summary>
        protected bool opened;
        /// <summary>
        /// Dictionary of metadata in the multi-file extras element.
        /// </summary>
        protected readonly Dictionary<string, string> extrasCollection;
        
            
        /// <summary>
        /// Constructs a multi-file object.
        /// </summary>
        /// <param name="filePath">Path to the multi-file.</param>
        public VELVOVOMultifile(string filePath) {
            this.filePath = filePath;
            this.imageCount = 0;
            // Copies default to 1 and gaps to 0 when the header has no copies block.
            this.hCopies = 1;
            this.vCopies = 1;
            this.hCopyGap = 0.0;
            this.vCopyGap = 0.0;
            this.firstImageOffset = 0;
            this.opened = false;
            this.testPrint = false;
            this.globalPreview = null;
            this.extrasCollection = new Dictionary<string, string>();
        }

        #region IDisposable Members

        /// <summary>
        /// IDisposable pattern.
        /// </summary>
        public void Dispose() {
            if (globalPreview != null)
                globalPreview.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Open the file for reading.
        /// </summary>
        public void Open() {
            if (!opened) {
                if (!File.Exists(filePath)) {
                    throw new FileNotFoundException(String.Format("File {0} does not exist.", filePath));
                }
                string extension = Path.GetExtension(filePath);
                FileStream velvovoStream = null;
                long imageBytes;
                XmlTextReader reader = null;
                XmlReader r = null;
                XmlReaderSettings conformance;
                try {
                    velvovoStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    // The header is read from the start of the file because image data follows it
                    // at a byte offset worked out from its length.
                    velvovoStream.Seek(0, SeekOrigin.Begin);   // seek to beginning of file
                    reader = new XmlTextReader(velvovoStream, XmlNodeType.Element, null);
                    // No external DTDs or entities are fetched while reading the header.
                    reader.XmlResolver = null;      // don't resolve external dtd's or entities
                    reader.Normalization = false;   // don't normalize the content
                    conformance = new XmlReaderSettings();
                    // Fragment conformance lets the reader stop after the header element instead
                    // of demanding one well-formed document for the whole binary file.
                    conformance.ConformanceLevel = ConformanceLevel.Fragment;
                    conformance.IgnoreWhitespace = false;
                    conformance.IgnoreComments = true;
                    // Character checking is off so that binary bytes after the header do not fail
                    // the read.
                    conformance.CheckCharacters = false;
                    r = XmlReader.Create(reader, conformance);
                    r.MoveToContent();  // skip the XML Declaration
                    // read the global header
                    XmlReader headerReader = r.ReadSubtree();
                    headerReader.MoveToContent(); // skip the Whitespace
                    string header = headerReader.ReadOuterXml();
                    // The preview starts right after the header's end tag as it stands on disk,
                    // whatever comes before the header and however its text is written.
                    byte[] endTag = Encoding.UTF8.GetBytes(header.Substring(header.LastIndexOf("</")));
                    int matched = 0, next;
                    velvovoStream.Seek(0, SeekOrigin.Begin);
                    while (matched < endTag.Length && (next = velvovoStream.ReadByte()) != -1)
                        matched = (next == endTag[matched]) ? matched + 1 : ((next == endTag[0]) ? 1 : 0);
                    // store the number of image bytes read
                    imageBytes = velvovoStream.Position;
                    // parse the result and set the properties
                    ParseGlobalHeaderString(header);
                    // Layout on disk: header, then a preview of globalPreviewSize bytes, then the
                    // first image.
                    firstImageOffset = imageBytes + globalPreviewSize;
                    // get the global preview
                    if (globalPreviewSize > 0)
                        GetGlobalPreview(velvovoStream, imageBytes, globalPreviewSize);
                    opened = true;
                }
                catch (Exception ex) {
                    opened = false;
                    // Any failure, including a missing preview, is rethrown as an XmlException,
                    // and the object stays unopened.
                    throw new XmlException("Error reading the global header -- " + ex.Message);
                }
                finally {
                    // Closing in reverse order of creation releases the readers before the file
                    // stream.
                    if (r != null) r.Close();
                    if (reader != null) reader.Close();                    
                    if (velvovoStream != null) velvovoStream.Close();
                }
            }
        }

        /// <summary>
        /// Parse the global header, filling in the property values.
        /// </summary>
        /// <param name="xmlHeader">The header contents.</param>
        private void ParseGlobalHeaderString(string xmlHeader) {
            XmlReader headerReader;
            XmlReaderSettings headerConformance = new XmlReaderSettings();
            headerConformance.ConformanceLevel = ConformanceLevel.Fragment;
            headerConformance.IgnoreWhitespace = true;
            headerConformance.IgnoreComments = true;
            headerConformance.CheckCharacters = false;
            StringReader sReader = new StringReader(xmlHeader);
            headerReader = XmlReader.Create(sReader, headerConformance);
            headerReader.MoveToContent();   // move to the head node
            // The loop runs to the end of the header; nodes that are not known elements, such as
            // text or end tags, are stepped past.
            while (!headerReader.EOF) {
                // Element names are matched case-insensitively.
                switch (headerReader.Name.ToLower()) {
                    // VELVOVOHeader elements
                    case "imagename":
                        imageName = headerReader.ReadElementContentAsString();
                        break;
                    case "version":
                        version = headerReader.ReadElementContentAsDouble();
                        break;
                    case "hinches":
                        hInches = headerReader.ReadElementContentAsDouble();
                        break;
                    case "vinches":
                        vInches = headerReader.ReadElementContentAsDouble();
                        break;
                    case "xoffset":
                        xOffset = headerReader.ReadElementContentAsDouble();
                        break;
                    case "yoffset":
                        yOffset = headerReader.ReadElementContentAsDouble();
                        break;
                    case "copies":
                        // ReadInnerXml moves past the whole element, so its children are parsed by
                        // their own readers and not seen here.
                        ParseGlobalCopiesBlock(headerReader.ReadInnerXml());
                        break;
                    case "media":
                        ParseGlobalMediaBlock(headerReader.ReadInnerXml());
                        break;
                    case "testprint":
                        testPrint = headerReader.ReadElementContentAsBoolean();
                        break;
                    case "previewsize":
                        globalPreviewSize = headerReader.ReadElementContentAsLong();
                        break;
                    case "extras":
                        // multi-file extended format unique to this class
                        ParseGlobalExtrasBlock(headerReader.ReadInnerXml());
                        break;
                    default:
                        // Unknown elements are entered, not skipped, so their children are also
                        // passed through this switch.
                        headerReader.Read();
                        break;
                }
            }
        }

        /// <summary>
        /// Parse the global copies block.
        /// </summary>
        /// <param name="copyBlock">Copy block.</param>
        private void ParseGlobalCopiesBlock(string copyBlock) {
            XmlReader copyReader;
            XmlReaderSettings copyConformance = new XmlReaderSettings();
            copyConformance.ConformanceLevel = ConformanceLevel.Fragment;
            copyConformance.IgnoreWhitespace = true;
            copyConformance.IgnoreComments = true;
            copyConformance.CheckCharacters = false;
            StringReader sReader = new StringReader(copyBlock);
            copyReader = XmlReader.Create(sReader, copyConformance);
            copyReader.MoveToContent();
            while (copyReader.NodeType == XmlNodeType.Element) {
                switch (copyReader.Name.ToLower()) {
                    case "hcopies":
                        this.hCopies = copyReader.ReadElementContentAsInt();
                        break;
                    case "vcopies":
                        this.vCopies = copyReader.ReadElementContentAsInt();
                        break;
                    case "hcopygap":
                        this.hCopyGap = copyReader.ReadElementContentAsDouble();
                        break;
                    case "vcopygap":
                        this.vCopyGap = copyReader.ReadElementContentAsDouble();
                        break;
                    default:
                        // unknown element type
                        copyReader.Skip();
                        continue;
                }
            }
        }

        /// <summary>
        /// Parse the global media block.
        /// </summary>
        /// <param name="mediaBlock">Media block.</param>
        private void ParseGlobalMediaBlock(string mediaBlock) {
            XmlReader mediaReader;
            XmlReaderSettings mediaConformance = new XmlReaderSettings();
            mediaConformance.ConformanceLevel = ConformanceLevel.Fragment;
            mediaConformance.IgnoreWhitespace = true;
            mediaConformance.IgnoreComments = true;
            mediaConformance.CheckCharacters = false;
            StringReader sReader = new StringReader(mediaBlock);
            mediaReader = XmlReader.Create(sReader, mediaConformance);
            mediaReader.MoveToContent();
            while (mediaReader.NodeType == XmlNodeType.Element) {
                switch (mediaReader.Name.ToLower()) {
                    case "mediawidth":
                        mediaWidth = mediaReader.ReadElementContentAsDouble();
                        break;
                    case "mediaheight":
                        mediaHeight = mediaReader.ReadElementContentAsDouble();
                        break;
                    case "mediathickness":
                        mediaThickness = mediaReader.ReadElementContentAsDouble();
                        break;
                    default:
                        // uknown element type
                        mediaReader.Skip();
                        continue;
                }
            }
        }

        private void ParseGlobalExtrasBlock(string extrasBlock) {
            XmlReaderSettings extrasConformance = new XmlReaderSettings();
            extrasConformance.ConformanceLevel = ConformanceLevel.Fragment;
            extrasConformance.IgnoreWhitespace = true;
            extrasConformance.IgnoreComments = true;
            extrasConformance.CheckCharacters = false;
            XmlReader r = XmlReader.Create(new StringReader(extrasBlock), extrasConformance);
            r.MoveToContent();
            while (r.NodeType == XmlNodeType.Element) {
                // Each extras child is stored under its own element name; a repeated name makes
                // Dictionary.Add throw, which Open reports as a header error.
                extrasCollection.Add(r.Name, r.ReadInnerXml());
            }
        }

        /// <summary>
        /// Obtain a collection of VELVOVOFile single-image objects. These 
        /// object do not read any data into memory until requested.
        /// </summary>
        /// <returns>The layers of the multi-file.</returns>
        public List<T> GetLayers<T>() 
            where T : VELVOVOFile3
        {
            // check that the object is even open
            if (!opened)
                throw new ApplicationException("A multi-layer file must be opened before its layers can be read.");
            long firstImage = firstImageOffset;
            // A separate stream is used to walk the layers; each layer opens the file again at its
            // own offset.
            FileStream readFile = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            readFile.Seek(firstImage, SeekOrigin.Begin);
            List<T> layers = new List<T>();
            // check for end of file
            while (readFile.ReadByte() > -1) {
                // create a new layer at the current offset
                T sif = (T)Activator.CreateInstance(typeof(T), filePath, FileMode.Open, FileAccess.Read, firstImage);
                if (!sif.Open()) {
                    // A layer that fails to open ends the list, keeping the layers read so far.
                    break;
                }
                sif.TestPrint = this.testPrint;
                layers.Add(sif);
                // set the next location
                firstImage = firstImage + (long)sif.ImageSizeBytes;
                readFile.Seek(firstImage, SeekOrigin.Begin);
            }
            readFile.Close();
            return layers;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Get the global preview.
        /// </summary>
        public Bitmap GlobalPreview {
            get { return globalPreview; }
        }

        /// <summary>
        /// The number of individual image objects contained in this print file.
        /// </summary>
        public int ImageCount {
            // This value is set only in the constructor, so it stays 0 here.
            get { return imageCount; }
        }

        /// <summary>
        /// Gets a value indicating whether this object is open.
        /// </summary>
        public bool IsOpen {
            get { return opened; }
        }

        /// <summary>
        /// Gets a value indicating whether this image files contains data for a test print.
        /// </summary>
        public bool TestPrint {
            get { return testPrint; }
        }

        /// <summary>
        /// Gets the horizontal offset in inches of the print 
        /// from the top-left of the media.
        /// </summary>
        public double XOffset {
            get { return xOffset; }
        }

        /// <summary>
        /// Gets the vertical offset in inches of the drop from the
        /// top-left of the print media.
        /// </summary>
        public double YOffset {
            get { return yOffset; }
        }

        /// <summary>
        /// Gets the horizontal width of this print file object in inches.
        /// </summary>
        public double Width {
            get { return hInches; }
        }

        /// <summary>
        /// Gets the vertical width of this print file object in inches.
        /// </summary>
        public double Height {
            get { return vInches; }
        }

        /// <summary>
        /// Gets the number of horizontal copies that this object
        /// represents.
        /// </summary>
        public int HorizontalCopies {
            get { return hCopies; }
        }

        /// <summary>
        /// Gets the number of vertical copies that this object represents.
        /// </summary>
        public int VerticalCopies {
            get { return vCopies; }
        }

        /// <summary>
        /// Gets the horizontal gap between images in inches.
        /// </summary>
        public double HorizontalCopyGap {
            get { return hCopyGap; }
        }

        /// <summary>
        /// Gets the vertical gap between images in inches.
        /// </summary>
        public double VerticalCopyGap {
            get { return vCopyGap; }
        }

        #endregion
    }
}
