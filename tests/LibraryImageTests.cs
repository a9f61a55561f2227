/*
 * Tests for the image library and the password dialog. VELVOVO files are written with VELVOVOFile3
 * or as raw bytes, then read back through VELVOVOFile or VELVOVOFileImageLineSource, which checks
 * line data, the stored and shown dot counts, and that a header without a color map is refused.
 * MadeSource serves fixed 1-bit black rows from memory and feeds the stitching and upscaling
 * sources, whose output bytes are compared with hand-worked values. The password dialog is driven
 * on the test thread, with a timer closing the message box that a wrong password raises.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Image;
using Xunit;

namespace VeltaDex.Tests
{
    public class LibraryImageTests
    {
        /// <summary>
        /// The order in which the planes of each line are written, and the names used to pick a
        /// plane out of an ImageLine.
        /// </summary>
        static readonly string[] Colors = { "cyan", "magenta", "yellow", "black" };

        /// <summary>
        /// Writes a version 6 or 7 file the way the library writes one: header, an empty preview block
        /// (libgdiplus cannot draw the 16-bit preview), then one plane per color for each line. Byte i of line l of color c is (l * 16 + c * 4 + i).
        /// </summary>
        static string WriteVelvovo(int hDots, int vDots, int version)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".velvovo");
            VELVOVOFile3 file = new VELVOVOFile3(path, FileMode.Create, FileAccess.ReadWrite);
            Assert.True(file.Open());
            file.HorizontalDots = hDots;
            file.VerticalDots = vDots;
            file.Version = version;
            Assert.True(file.WriteHeaderToFile());
            // Bytes per plane line are the dots rounded up to whole bytes: 32 dots give 4 bytes,
            // and 33 would give 5.
            int bytes = (hDots + 7) / 8;
            for (int line = 0; line < vDots; line++)
            {
                for (int c = 0; c < Colors.Length; c++)
                {
                    // The four planes of a line go in Colors order. For 5 lines of 4 bytes the
                    // largest value is 4*16 + 3*4 + 3 = 79, so the byte cast never wraps.
                    file.WriteNextLine(Enumerable.Range(0, bytes).Select(i => (byte)(line * 16 + c * 4 + i)).ToArray());
                }
            }
            // The file is disposed before the path is returned, so the reader opens a complete
            // file.
            file.Dispose();
            return path;
        }

        [Theory, InlineData(6), InlineData(7)]
        public void FileWrittenByTheLibraryReadsBackLineByLine(int version)
        {
            string path = WriteVelvovo(32, 5, version);
            VELVOVOFileImageLineSource source = new VELVOVOFileImageLineSource(path, false);
            Assert.True(source.Open());
            // 32 dots at one bit per dot make 4 bytes per line.
            Assert.Equal(4, source.LineLengthBytes);
            Assert.Equal(5, source.VerticalDots);
            Assert.NotNull(source.GetColorMap());

            ImageLine line;
            int read = 0;
            while (source.ReadNextLine(out line))
            {
                for (int c = 0; c < Colors.Length; c++)
                {
                    Assert.Equal(Enumerable.Range(0, 4).Select(i => (byte)(read * 16 + c * 4 + i)).ToArray(),
                        line[Colors[c]].LineData);
                }
                Assert.Equal(read, line.LineNumber);
                read++;
            }
            // Reading stops at VerticalDots, not one line later.
            Assert.Equal(5, read);
            source.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void LowResolutionHeaderRewrittenKeepsItsStoredDotsAndDpi()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".velvovo");
            // The file is 1024 bytes of header area followed by 2 lines times 4 colors times 2
            // bytes, since 16 dots need 2 bytes per plane line; the bytes after the ASCII header
            // are zero.
            byte[] file = new byte[1024 + 2 * 4 * 2];
            byte[] header = System.Text.Encoding.ASCII.GetBytes("VERSION=5\r\nHDOTS=16\r\nVDOTS=2\r\nDPI=90\r\n");
            Array.Copy(header, file, header.Length);
            File.WriteAllBytes(path, file);
            VELVOVOFile rewritten = new VELVOVOFile(path, FileMode.Open, FileAccess.ReadWrite);
            Assert.True(rewritten.Open());
            // The header is written back from the values Open parsed, so this checks that a
            // rewrite keeps the stored dots and DPI.
            Assert.True(rewritten.WriteHeaderToFile());
            rewritten.Dispose();

            // Read again, the 90 DPI data is scaled up as before: 16 dots stored, 32 shown.
            VELVOVOFile read = new VELVOVOFile(path, FileMode.Open, FileAccess.Read);
            Assert.True(read.Open());
            Assert.Equal(16, read.OrigHDots);
            Assert.Equal(32, read.HorizontalDots);
            read.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void HeaderWithoutColorMapDoesNotOpen()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".velvovo");
            // The XML header holds only version, hdots and vdots, with zeros after it; Open must
            // return false rather than throw.
            byte[] file = new byte[1024 * 24 + 64];
            byte[] header = System.Text.Encoding.ASCII.GetBytes("<header><version>7</version><hdots>8</hdots><vdots>2</vdots></header>");
            Array.Copy(header, file, header.Length);
            File.WriteAllBytes(path, file);

            VELVOVOFileImageLineSource source = new VELVOVOFileImageLineSource(path, false);
            Assert.False(source.Open());
            source.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// A source over fixed lines of one color, 1 bit deep.
        /// </summary>
        class MadeSource : ImageLineSource
        {
            /// <summary>
            /// One byte array per line, all for the black plane; Open takes the width from rows[0],
            /// so there must be at least one row.
            /// </summary>
            readonly byte[][] rows;

            public MadeSource(params byte[][] rows)
            {
                this.rows = rows;
            }

            /// <summary>
            /// Open fills the base class's protected fields. At 1 bit per pixel the dots are bytes
            /// times 8, and 100 dpi each way makes 0.01 inch one dot.
            /// </summary>
            public override bool Open()
            {
                colorMap = new ColorMap(new[] { "black" });
                bpp = 1;
                hBytes = rows[0].Length;
                hDots = hBytes * 8;
                vDots = rows.Length;
                vDotsPerInch = 100;
                hDotsPerInch = 100;
                opened = true;
                return true;
            }

            public override void Dispose() { opened = false; }

            public override bool ReadNextLine(out ImageLine imageLine)
            {
                // Reads at lineIndex and post-increments it; ReadLine then sets lineIndex to the
                // next line, so random reads also move the sequential position.
                return ReadLine((int)lineIndex++, out imageLine);
            }

            public override bool ReadLine(int lineNumber, out ImageLine imageLine)
            {
                imageLine = null;
                // An out-of-range line gives false and a null line, which is how sequential
                // reading ends after the last row.
                if (lineNumber < 0 || lineNumber >= rows.Length)
                {
                    return false;
                }
                // One plane per color in the map, here black only.
                byte[][] data = { rows[lineNumber] };
                imageLine = new ImageLine();
                imageLine.FillLine("made", lineNumber, colorMap, ref data);
                // LineLength is set after FillLine to the width that Open recorded.
                imageLine.LineLength = hBytes;
                lineIndex = lineNumber + 1;
                return true;
            }
        }

        [Fact]
        public void StitchingPlacesCopiesSideBySideAndBelow()
        {
            StitchingImageLineSource.StitchingInfo info = new StitchingImageLineSource.StitchingInfo();
            info.ImageSource = new MadeSource(new byte[] { 0xF0 }, new byte[] { 0x0F });
            // The copies start after a left margin, and one copy count means one copy besides the
            // original in that direction.
            info.LeftEdge = 0.08;          // 8 dots at 100 dpi: one byte in
            info.HorizontalCopies = 1;     // two copies across
            info.VerticalCopies = 1;       // two copies down
            StitchingImageLineSource source = new StitchingImageLineSource(info, 100, 1);
            Assert.True(source.Open());
            // Two rows times two copies down gives 4 lines; across, 1 margin byte plus 2 copies of
            // 1 byte gives 3 bytes.
            Assert.Equal(4, source.VerticalDots);
            Assert.Equal(3, source.LineLengthBytes);

            ImageLine line;
            // Each line is a zero margin byte followed by the row twice; the second vertical copy
            // repeats the rows 0xF0 and 0x0F.
            byte[][] expected = { new byte[] { 0, 0xF0, 0xF0 }, new byte[] { 0, 0x0F, 0x0F },
                                  new byte[] { 0, 0xF0, 0xF0 }, new byte[] { 0, 0x0F, 0x0F } };
            for (int i = 0; i < 4; i++)
            {
                Assert.True(source.ReadNextLine(out line));
                Assert.Equal(expected[i], line["black"].LineData);
            }
            // After the last stitched line, reading reports false.
            Assert.False(source.ReadNextLine(out line));
        }

        [Fact]
        public void UpscalingOneToTwoThenTwoToFourUsesTheExpansions()
        {
            // 1 bit: 1 -> 3; 2 bits: 0,1,2,3 -> 0,5,10,15
            ImageLineSource source = new UpscaleImageLineSource2To4(
                new UpscaleImageLineSource1To2(new MadeSource(new byte[] { 0xA0 }), new byte[] { 0, 3 }),
                new byte[] { 0, 5, 10, 15 });
            Assert.True(source.Open());
            Assert.Equal(4, source.BitsPerPixel);
            // 8 pixels at 4 bits are 32 bits, which is 4 bytes.
            Assert.Equal(4, source.LineLengthBytes);

            ImageLine line;
            Assert.True(source.ReadLine(0, out line));
            // pixels 1,0,1,0,0,0,0,0 -> 3,0,3,0,... at 2 bits -> 15,0,15,0,... at 4 bits
            Assert.Equal(new byte[] { 0xF0, 0xF0, 0x00, 0x00 }, line["black"].LineData);
        }

        [Fact]
        public void UpscalingRejectsASourceOfTheWrongDepth()
        {
            // A 1-bit source handed straight to the 2-to-4 stage is the wrong depth, so Open
            // throws ImageLineScalingException.
            ImageLineSource source = new UpscaleImageLineSource2To4(new MadeSource(new byte[] { 0 }), new byte[] { 0, 5, 10, 15 });
            Assert.Throws<ImageLineScalingException>(() => source.Open());
        }

        static void Enter(PasswordEntryDialog dialog, string password)
        {
            // The dialog is shown modelessly so the call returns and the test can type and click;
            // Find with true also searches nested controls.
            dialog.Show();
            Control[] boxes = dialog.Controls.Find("passwordEntry_TextBox", true);
            boxes[0].Text = password;
            ((Button)dialog.Controls.Find("passwordOk_Button", true)[0]).PerformClick();
        }

        [Fact]
        public void PasswordDialogAcceptsOnlyTheHashedPassword()
        {
            // The dialog gets only the hash and compares the hash of what is typed against it.
            string hash = SecurityUtils.GetSHA1Base64HashString("opensesame");

            PasswordEntryDialog wrong = new PasswordEntryDialog(hash);
            // The wrong password shows a message box; close it from a timer on the same thread.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f != wrong) f.Close();
                }
            };
            closer.Start();
            Enter(wrong, "letmein");
            closer.Stop();
            Assert.False(wrong.CorrectPasswordEntered);
            // After a wrong password the entry box is cleared.
            Assert.Equal("", wrong.Controls.Find("passwordEntry_TextBox", true)[0].Text);
            wrong.Close();

            PasswordEntryDialog right = new PasswordEntryDialog(hash);
            Enter(right, "opensesame");
            Assert.True(right.CorrectPasswordEntered);
            Assert.False(right.Canceled);
        }
    }
}
