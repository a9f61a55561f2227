/*
 * Extends the image file reader to pull the overprint count, preview block size, target printer
 * and print mode name from the XML header. Files whose target printer is not t660 or t660uv are
 * rejected with IrisVELVOVOFileBadVersionException. The constructors that take an offset store it
 * in startOffset once the base constructor has run; the shorter ones pass 0.
 */
using System;
using System.IO;

using VeltaDex.Image;
using System.Xml.XPath;

namespace VeltaDex.Iris
{
    public class IrisVELVOVOFile3 : VeltaDex.Image.VELVOVOFile3
    {
        /// <summary>
        /// Number of overprints read from the header's overprints element.
        /// </summary>
        protected int overprints = 0;

        public IrisVELVOVOFile3(string path, System.IO.FileMode mode, System.IO.FileAccess access)
            : this(path, mode, access, 0)
        {
        }

        protected string printModeName = "";
        protected string targetPrinter = "";

        public IrisVELVOVOFile3(string path, System.IO.FileMode mode, System.IO.FileAccess access, long fileStartOffset)
            : base(path, mode, access)
        {
            this.startOffset = fileStartOffset;
        }

        public IrisVELVOVOFile3(string path, System.IO.FileMode mode, System.IO.FileAccess access, ColorMap map)
            : this(path, mode, access, map, 0)
        {
        }

        public IrisVELVOVOFile3(string path, System.IO.FileMode mode, System.IO.FileAccess access, ColorMap map, long fileStartOffset)
            : base(path, mode, access, map)
        {
            this.startOffset = fileStartOffset;
        }

        /// <summary>
        /// Goes through the print header and extracts and derives all the values
        /// we are interested in from it.  Typically this is only done once 
        /// as the file is opened.
        /// </summary>
        protected override void ExtractHeaderInfo()
        {
            base.ExtractHeaderInfo();
            // Parses headerText after base.ExtractHeaderInfo has run, so the base class's own
            // header fields are read first.
            XPathDocument doc = new XPathDocument(new StringReader(this.headerText));
            XPathNavigator nav = doc.CreateNavigator();

            // Each XPath starts with //, so a matching element is found at any depth of the
            // header.
            base.SetVariableFromHeader<int>(ref this.overprints, 0, nav.SelectSingleNode("//overprints"));
            
            // 512 << 10 is 524288, so the preview block size passed here is 512 KiB.
            base.SetVariableFromHeader<Int64>(ref this.previewBlockSize, ((Int64)512) << 10, nav.SelectSingleNode("//previewsize"));
            base.SetVariableFromHeader<string>(ref this.targetPrinter, "", nav.SelectSingleNode("//targetprinter"));
            if (this.targetPrinter != null)
            {
                // Lower-casing and trimming let a value such as " T660UV " match.
                this.targetPrinter = this.targetPrinter.ToLower().Trim();
            }
            // A null printer, or any value other than t660 or t660uv, stops the header from being
            // accepted.
            if (this.targetPrinter == null || (this.targetPrinter != "t660" && this.targetPrinter != "t660uv"))
            {
                throw new IrisVELVOVOFileBadVersionException("ERROR:  This file was not ripped for the T660 or T1000.");
            }
        }

        /// <summary>
        ///  Gets the print mode information from the header.
        /// <param name="printModeXml">The xml string containing the print mode information.</param>
        /// </summary>
        protected override void ExtractPrintMode(string printModeXml)
        {
            // printModeXml is parsed here independently of the base class, and the name is taken
            // from its first name element at any depth.
            XPathDocument doc = new XPathDocument(new StringReader(printModeXml));
            XPathNavigator nav = doc.CreateNavigator();
            base.ExtractPrintMode(printModeXml);
            base.SetVariableFromHeader<string>(ref this.printModeName, "", nav.SelectSingleNode("//name"));
        }

        public string PrintModeName
        {
            get { return this.printModeName; }
        }

        public int Overprints
        {
            get { return this.overprints; }
        }
    }

    /// <summary>
    /// Thrown by ExtractHeaderInfo when the header's target printer is not accepted.
    /// </summary>
    public sealed class IrisVELVOVOFileBadVersionException : System.ApplicationException
    {
        public IrisVELVOVOFileBadVersionException() 
        {
        }

        public IrisVELVOVOFileBadVersionException(String message) : base(message) 
        { 
        }
    }
}
