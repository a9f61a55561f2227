/*
 * Groups BaseXaar1001HHPrinthead rows into one collection and builds what the carriage MUX
 * receives for them. Derived classes create the rows and move them when the datum changes.
 * FillHeadsFromCache splits a range of image rows between the first two heads by parity.
 * GetSwathHeader builds the MUX header that precedes each head's own header. GetConfigurationSwath
 * appends waveform data read from a file, in which two 2040-character ASCII blocks are merged into
 * one byte array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using VeltaDex.Image;
using VeltaDex.Global;

namespace VeltaDex.Head
{
    public abstract class BaseXaar1001Printhead<T> : BasePrintheadCollection<T> where T : BaseXaar1001HHPrinthead
    {
        /// <summary>
        /// Constructs a Xaar head collection with two rows.
        /// Due to the symmetric nature of the MUX, the first row
        /// is always the "wet" row.  That is, the first row will 
        /// always fire first.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="headDatum"></param>
        /// <param name="angle"></param>
        /// <param name="firstRowReversed"></param>
        public BaseXaar1001Printhead(int address, string name, string color, DatumLocation headDatum, double angle, bool firstRowReversed)
        {
            // datum and firstRowReversed are stored before InstantiateRows runs, so the derived
            // override can read them.
            this.datum = headDatum;
            this.firstRowReversed = firstRowReversed;
            InstantiateRows(address, name, color, headDatum, angle, firstRowReversed);
        }
        
        protected abstract void InstantiateRows(int address, string name, string color, DatumLocation headDatum, double angle, bool firstRowReversed);
        protected abstract void UpdateRowDatum(DatumLocation headDatum);
        
        public virtual void FillHeadsFromCache(IHeadFillSource source, int begin, int end)
        {
            // Row indexes are halved and their parity decides which head takes the extra index.
            // With firstRowReversed, begin 3 and end 8 give beginIndex 1 (odd) and endIndex 4
            // (even), so heads[0] gets 1 to 3 and heads[1] gets 2 to 4.
            int beginIndex = begin / 2;
            bool beginRemainder = (begin % 2) == 0 ? false : true;
            int endIndex = end / 2;
            bool endRemainder = (end % 2) == 0 ? false : true;

            if (firstRowReversed)
            {
                if (beginRemainder && endRemainder)
                {
                    heads[0].FillFromImageCache(source, beginIndex, endIndex);
                    heads[1].FillFromImageCache(source, beginIndex + 1, endIndex);
                }
                // The 0 got even and 1 got odd
                else if (beginRemainder)
                {
                    heads[0].FillFromImageCache(source, beginIndex, endIndex - 1);
                    heads[1].FillFromImageCache(source, beginIndex + 1, endIndex);
                }
                // The 0 got odd and 1 got even
                else if (endRemainder)
                {
                    heads[0].FillFromImageCache(source, beginIndex, endIndex);
                    heads[1].FillFromImageCache(source, beginIndex, endIndex);
                }
                else
                {
                    heads[0].FillFromImageCache(source, beginIndex, endIndex - 1);
                    heads[1].FillFromImageCache(source, beginIndex, endIndex);
                }
            }
            else
            {
                // This mirrors the branch above with heads[0] and heads[1] swapped.
                if (beginRemainder && endRemainder)
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex);
                    heads[0].FillFromImageCache(source, beginIndex + 1, endIndex);
                }
                // The 0 got even and 1 got odd
                else if (beginRemainder)
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex - 1);
                    heads[0].FillFromImageCache(source, beginIndex + 1, endIndex);
                }
                // The 0 got odd and 1 got even
                else if (endRemainder)
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex);
                    heads[0].FillFromImageCache(source, beginIndex, endIndex);
                }
                else
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex - 1);
                    heads[0].FillFromImageCache(source, beginIndex, endIndex);
                }
            }
        }

        protected override void ConstructCarriageSwathHeader(HeadSwath muxOutBuffer, bool reversePass, int fires)
        {
            // Ordinary print swaths use the non-configuration form of the header.
            muxOutBuffer.Header = GetSwathHeader(false, reversePass, fires);
        }

        /// <summary>
        /// The layout is four 0x00 bytes, four 0xFF bytes, a control byte, the head count, the
        /// per-head header size and a six-byte fire block; 8 + 3 + 6 = 17 bytes come before the
        /// per-head headers.
        /// </summary>
        protected List<byte> GetSwathHeader(bool configuration, bool reverse, int firesInSwath)
        {
            List<byte> muxSwathHeader;
            byte controlByte = 0x10;
            int dataStartAt = 17;
            int headCount = heads.Count;
            int headerSize;

            // This is only the list's starting capacity: two heads with 8-byte headers give 17 +
            // 16 = 33.
            headerSize = dataStartAt + headCount * this.heads[0].HeaderSize;

            muxSwathHeader = new List<byte>(headerSize);

            // Bit Stuffing
            for (int i = 0; i < 4; ++i)
                muxSwathHeader.Add(0x00);

            for (int i = 0; i < 4; ++i)
                muxSwathHeader.Add(0xFF);

            // Forward passes set bit 0 on 0x10, giving 0x11, and reverse passes set bit 1, giving
            // 0x12.
            if (!reverse)
                controlByte |= 0x01;
            else
                controlByte |= 0x02;

            muxSwathHeader.Add(controlByte);
            muxSwathHeader.Add((byte)heads.Count);
            muxSwathHeader.Add((byte)heads[0].HeaderSize);

            // Fire control block
            if (configuration == true)
            {
                // Configuration uses a fixed six-byte block in place of the fire count.
                muxSwathHeader.Add(0xF8);   muxSwathHeader.Add(0x07);   muxSwathHeader.Add(0x01);
                muxSwathHeader.Add(0x00);   muxSwathHeader.Add(0x00);   muxSwathHeader.Add(0x00);
            }
            else
            {
                muxSwathHeader.Add(0x00);
                muxSwathHeader.Add(0x01);
                // The fire count is written as four bytes, low byte first: 1000 becomes E8 03 00
                // 00.
                muxSwathHeader.Add((byte)(firesInSwath));
                muxSwathHeader.Add((byte)(firesInSwath >> 8));
                muxSwathHeader.Add((byte)(firesInSwath >> 16));
                muxSwathHeader.Add((byte)(firesInSwath >> 24));
            }

            for (int j = 0; j < heads.Count; j++) //Number of Heads
            {
                if (configuration == true)
                    muxSwathHeader.AddRange(heads[j].GetConfigurationHeader());
                else
                    muxSwathHeader.AddRange(heads[j].GetHeadSwathHeader());
            }

            return muxSwathHeader;
        }

        public List<byte> GetConfigurationSwath(string file)
        {
            List<byte> muxSwathHeader;
            byte[] configurationData;
            string waveformID, sampleClock;
            int twoSets;

            // In configuration mode the fire count argument is not written, so the 1 has no effect
            // on the bytes.
            muxSwathHeader = GetSwathHeader(true, false, 1);
            configurationData = GetConfigurationData(file, out waveformID, out sampleClock);
            // GetConfigurationData returns null after any read error, which is turned into an
            // exception here.
            if (configurationData == null)
                throw new IOException("Configuration data could not be read from " + file);

            // The same configuration block is appended twice after the header.
            for (twoSets = 0; twoSets < 2; twoSets++)
                muxSwathHeader.AddRange(configurationData);

            return muxSwathHeader;
        }

        public static string GetSampleClock(string file)
        {
            FileStream configData;
            BinaryReader configurationFile;
            string sampleClock;
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            try
            {
                configData = File.Open(file, FileMode.Open, FileAccess.Read);
                configurationFile = new BinaryReader(configData, System.Text.Encoding.ASCII);

                // This is 6 + 2 * 2040 = 4086, the point just past both data blocks; the first
                // four bytes read there are discarded and the next four are returned.
                configData.Seek(6 + 2 * (2048 - 8), SeekOrigin.Begin);
                asciiEncoding.GetString(configurationFile.ReadBytes(4));
                sampleClock = asciiEncoding.GetString(configurationFile.ReadBytes(4));

                configurationFile.Close();

                return sampleClock;
            }
            catch (Exception e)
            {
                // On any error the message is shown in a dialog and null is returned, so callers
                // must check for null.
                MessageBox.Show(e.Message, "GetSampleClock() error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        public static byte[] GetConfigurationData(string file, out string waveformID, out string sampleClock)
        {
            try
            {
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                byte[] rawDataCode, rawTempCode;
                int i;
                byte asciiCode;
                FileStream configData;
                BinaryReader configurationFile;

                configData = File.Open(file, FileMode.Open, FileAccess.Read);
                configurationFile = new BinaryReader(configData, System.Text.Encoding.ASCII);

                // The first 6 bytes of the file are skipped; two 2040-byte blocks follow, then
                // four bytes of waveform ID and four of sample clock.
                configData.Seek(6, SeekOrigin.Begin);
                rawDataCode = configurationFile.ReadBytes(2048 - 8);

                rawTempCode = configurationFile.ReadBytes(2048 - 8);

                waveformID = asciiEncoding.GetString(configurationFile.ReadBytes(4));
                sampleClock = asciiEncoding.GetString(configurationFile.ReadBytes(4));

                configurationFile.Close();

                // For each byte pair, the two bytes are swapped in both blocks and each character
                // is converted with AsciiToHex. Then the second block's value becomes the high
                // four bits over the first block's value: 0x3 and 0xA give 0x3A.
                for (i = 0; i < 2048 - 8; i += 2)
                {
                    // MSB, LSB
                    asciiCode = rawDataCode[i];
                    rawDataCode[i] = rawDataCode[i + 1];
                    rawDataCode[i + 1] = asciiCode;

                    asciiCode = rawTempCode[i];
                    rawTempCode[i] = rawTempCode[i + 1];
                    rawTempCode[i + 1] = asciiCode;

                    //Convert to hex
                    rawDataCode[i] = MathUtils.AsciiToHex(rawDataCode[i]);
                    rawDataCode[i + 1] = MathUtils.AsciiToHex(rawDataCode[i + 1]);

                    rawTempCode[i] = MathUtils.AsciiToHex(rawTempCode[i]);
                    rawTempCode[i + 1] = MathUtils.AsciiToHex(rawTempCode[i + 1]);

                    rawDataCode[i] = (byte)((rawTempCode[i] << 4) + rawDataCode[i]);
                    rawDataCode[i + 1] = (byte)((rawTempCode[i + 1] << 4) + rawDataCode[i + 1]);
                }

                // The merged result is 2040 bytes, the same as ConfigurationDataLength; a short
                // file leaves the arrays too small, and the indexing error lands in the catch.
                return rawDataCode;
            }
            catch (Exception e)
            {
                // Every exception ends here: the outs and the result are all null.
                MessageBox.Show(e.Message, "GetConfigurationData() error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                waveformID = null;
                sampleClock = null;
                return null;
            }
        }

        public int ConfigurationDataLength => 2048 - 8;

        public DatumLocation HeadDatum
        {
            get => datum;
            // Setting the datum also pushes it to the rows through the derived UpdateRowDatum.
            set
            {
                this.datum = value;
                UpdateRowDatum(this.datum);
            }
        }

        /// <summary>
        /// Color and ID are taken from the first head only.
        /// </summary>
        public string Color => heads[0].InkColor;
        public string ID => heads[0].HeadName;

        protected const int ROW_GAP_IN_MICRON = 4798;
        protected DatumLocation datum;
        protected bool firstRowReversed;
    }
}
