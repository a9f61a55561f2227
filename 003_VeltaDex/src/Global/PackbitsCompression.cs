/*
 * Implements PackBits run-length coding. In the output, a header byte from 0 to 127 is followed by
 * that many plus one literal bytes. A header that reads as a signed value from -1 to -127 is
 * followed by one byte that is repeated one minus that value times. Encoding appears three times
 * with the same four-state machine: a static version pulling bytes from a callback, a static
 * version reading an array, and an abstract class whose subclass supplies bytes. Decoding appears
 * twice, from a callback and from an abstract class. All output goes straight into a caller's
 * array from a start index, and each method returns the count of bytes it wrote.
 */
namespace VeltaDex.Global
{
    public static class PackbitsCompression
    {
        /// <summary>
        /// Each call supplies one byte through data and returns false once the source is exhausted.
        /// The callers treat the first false as end of input.
        /// </summary>
        public delegate bool GetNextBytesDelegate(out byte data);

        /// <summary>
        /// BASE has no packet open. LITERAL has a literal packet whose header, at Literalindex, can
        /// still grow. RUN means the last packet written was a run. LITERAL_RUN means a run packet
        /// was just written directly after a literal packet and may still be folded back into it.
        /// </summary>
        private enum EncodeState
        {
            BASE = 0,
            LITERAL,
            RUN,
            LITERAL_RUN
        };

        /// <summary>
        /// Gathers each maximal run of equal bytes from the callback and hands it to the state
        /// machine. It returns the number of bytes written, which is 0 if the callback yields
        /// nothing. No size check is made, so the buffer must hold the whole output, which can be
        /// longer than the input when literals dominate. A buffer that is too small ends in
        /// IndexOutOfRangeException after partial output.
        /// </summary>
        public static int Encode(byte[] compressionDataBuffer, int compressionDataStartIndex,
            GetNextBytesDelegate GetNextRawByte)
        {
            int compressionDataIndex = compressionDataStartIndex;
            int runLength;

            byte RunByte;

            EncodeState encodeState = EncodeState.BASE;

            // This records where the open literal packet's header sits. Later single bytes
            // increment that header in place rather than writing new headers.
            int Literalindex = compressionDataStartIndex;
            byte nextByte;
            // One byte of lookahead: the run scan reads past the run's end, and the first
            // differing byte starts the next run on the next pass.
            bool haveByte = GetNextRawByte(out nextByte);

            while (haveByte)
            {
                RunByte = nextByte;
                runLength = 1;

                // This counts equal bytes with no upper limit. Runs longer than 128 are split
                // inside the switch.
                while ((haveByte = GetNextRawByte(out nextByte)) && RunByte == nextByte)
                {
                    runLength += 1;
                }
                // A case re-dispatches the same run with continue after splitting a long run or
                // changing state. The break after the switch ends the handling of this run.
                while (true)
                {
                    switch (encodeState)
                    {
                        case EncodeState.BASE:
                            if (runLength > 1)
                            {
                                encodeState = EncodeState.RUN;

                                // A run packet holds at most 128 copies, written as 129, which is
                                // -127 when signed. Example: 300 equal bytes x give 129 x, 129 x,
                                // and then the 44 left over become 0xD5 x.
                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                    runLength -= 128;
                                    // The state is already RUN, so the remainder is handled by the
                                    // RUN case on re-dispatch.
                                    continue;
                                }
                                else
                                {
                                    // The count minus one is negated and wrapped to a byte: 2
                                    // copies give 0xFF, and 128 copies would give 0x81.
                                    compressionDataBuffer[compressionDataIndex++] = (byte)(-(runLength - 1));
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                }
                            }
                            else
                            {
                                // A lone byte opens a literal packet with header 0, which means
                                // one byte. Its header position is kept so that later bytes can
                                // extend it.
                                Literalindex = compressionDataIndex;
                                compressionDataBuffer[compressionDataIndex++] = 0;
                                compressionDataBuffer[compressionDataIndex++] = RunByte;

                                encodeState = EncodeState.LITERAL;
                            }
                            break;

                        case EncodeState.LITERAL:
                            if (runLength > 1)
                            {
                                // A run after an open literal is still written as a run packet.
                                // Going to LITERAL_RUN lets the next run decide whether to merge
                                // it back into the literal.
                                encodeState = EncodeState.LITERAL_RUN;

                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                    runLength -= 128;
                                    // On re-dispatch the LITERAL_RUN case sees a header of 129,
                                    // not 0xFF, so it moves to RUN and the rest of the run is
                                    // written there.
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)(-(runLength - 1));
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                }
                            }
                            else
                            {
                                // Header 127 means 128 bytes, the largest literal packet. The
                                // state then returns to BASE so that the next lone byte opens a
                                // new packet.
                                ++compressionDataBuffer[Literalindex];
                                if (compressionDataBuffer[Literalindex] == 127)
                                    encodeState = EncodeState.BASE;
                                compressionDataBuffer[compressionDataIndex++] = RunByte;
                            }
                            break;

                        // This matches BASE except the state is already RUN. Runs keep producing
                        // run packets, and a lone byte opens a literal.
                        case EncodeState.RUN:
                            if (runLength > 1)
                            {
                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)(-(runLength - 1));
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                }
                            }
                            else
                            {
                                Literalindex = compressionDataIndex;
                                compressionDataBuffer[compressionDataIndex++] = 0;
                                compressionDataBuffer[compressionDataIndex++] = RunByte;

                                encodeState = EncodeState.LITERAL;
                            }
                            break;

                        case EncodeState.LITERAL_RUN:
                            // A merge happens only when three things hold: the new run is a single
                            // byte, the run packet just written was a two-byte run (header 0xFF),
                            // and the literal header is below 126, so adding two stays within 127.
                            // Example: A B B C first gives 00 A FF B. On C the header becomes 02
                            // and the FF is replaced by B, giving 02 A B B. Then C is appended as
                            // 03 A B B C, five bytes instead of 00 A FF B 00 C.
                            if (runLength == 1
                                && compressionDataBuffer[compressionDataIndex - 2] == 0xff
                                && compressionDataBuffer[Literalindex] < (126))
                            {
                                compressionDataBuffer[Literalindex] += 2;
                                if (compressionDataBuffer[Literalindex] == 127)
                                    encodeState = EncodeState.BASE;
                                else
                                    encodeState = EncodeState.LITERAL;

                                // This overwrites the 0xFF header with the run byte. Both copies
                                // now sit in the literal, and the write index stays where it is.
                                compressionDataBuffer[compressionDataIndex - 2] = compressionDataBuffer[compressionDataIndex - 1];
                            }
                            else
                            {
                                encodeState = EncodeState.RUN;
                            }
                            // This always re-dispatches the current run under the new state.
                            // LITERAL or BASE places the lone byte, and RUN writes a longer run or
                            // opens a literal.
                            continue;

                        default:
                            break;
                    }

                    break;
                }
            }

            // This is the number of bytes written, not the end index.
            return (compressionDataIndex) - compressionDataStartIndex;
        }

		/// <summary>
		/// Same algorithm as the callback version, reading rawDataBuffer from index 0 to
		/// rawDataLength. A rawDataLength of 0 writes nothing and returns 0, and the output buffer
		/// is again not size-checked.
		/// </summary>
		public static int Encode(byte[] compressionDataBuffer, int compressionDataStartIndex,
                                             byte[] rawDataBuffer, int rawDataLength)
        {
            int compressionDataIndex = compressionDataStartIndex;

            int runLength;

            byte runByte;

            EncodeState encodeState = EncodeState.BASE;

            int Literalindex = compressionDataStartIndex;
            int rawDataIndex = 0;

            while (rawDataIndex < rawDataLength)
            {
                // The byte is consumed here, so the scan below compares the bytes that follow it.
                runByte = rawDataBuffer[rawDataIndex++];

                runLength = 1;

                // The scan stops at the first differing byte without consuming it, so that byte
                // starts the next run.
                while (rawDataIndex < rawDataLength && runByte == rawDataBuffer[rawDataIndex])
                {
                    rawDataIndex++;
                    runLength += 1;
                }
                while (true)
                {
                    switch (encodeState)
                    {
                        case EncodeState.BASE:
                            if (runLength > 1)
                            {
                                encodeState = EncodeState.RUN;

                                // Runs over 128 are split into 128-copy packets, as in the
                                // callback version.
                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = runByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)(-(runLength - 1));
                                    compressionDataBuffer[compressionDataIndex++] = runByte;
                                }
                            }
                            else
                            {
                                // A lone byte opens a one-byte literal and records its header
                                // position.
                                Literalindex = compressionDataIndex;
                                compressionDataBuffer[compressionDataIndex++] = 0;
                                compressionDataBuffer[compressionDataIndex++] = runByte;

                                encodeState = EncodeState.LITERAL;
                            }
                            break;

                        case EncodeState.LITERAL:
                            if (runLength > 1)
                            {
                                // Runs after an open literal go through LITERAL_RUN so that a
                                // two-byte run can later be merged back.
                                encodeState = EncodeState.LITERAL_RUN;

                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = runByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)(-(runLength - 1));
                                    compressionDataBuffer[compressionDataIndex++] = runByte;
                                }
                            }
                            else
                            {
                                // The header grows in place. At 127 the packet is full and the
                                // state returns to BASE.
                                ++compressionDataBuffer[Literalindex];
                                if (compressionDataBuffer[Literalindex] == 127)
                                    encodeState = EncodeState.BASE;
                                compressionDataBuffer[compressionDataIndex++] = runByte;
                            }
                            break;

                        case EncodeState.RUN:

                            // After a run, another run becomes a run packet and a lone byte opens
                            // a literal.
                            if (runLength > 1)
                            {
                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = runByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)(-(runLength - 1));
                                    compressionDataBuffer[compressionDataIndex++] = runByte;
                                }
                            }
                            else
                            {
                                Literalindex = compressionDataIndex;
                                compressionDataBuffer[compressionDataIndex++] = 0;
                                compressionDataBuffer[compressionDataIndex++] = runByte;

                                encodeState = EncodeState.LITERAL;
                            }
                            break;

                        case EncodeState.LITERAL_RUN:
                            // A preceding two-byte run is folded into the literal under the same
                            // conditions as in the callback version.
                            if (runLength == 1
                                && compressionDataBuffer[compressionDataIndex - 2] == 0xff
                                && compressionDataBuffer[Literalindex] < (126))
                            {
                                compressionDataBuffer[Literalindex] += 2;
                                if (compressionDataBuffer[Literalindex] == 127)
                                    encodeState = EncodeState.BASE;
                                else
                                    encodeState = EncodeState.LITERAL;

                                compressionDataBuffer[compressionDataIndex - 2] = compressionDataBuffer[compressionDataIndex - 1];
                            }
                            else
                            {
                                encodeState = EncodeState.RUN;
                            }

                            // The same run is always handled again under the state just chosen.
                            continue;

                        default:
                            break;
                    }

                    break;
                }
            }

            return (compressionDataIndex) - compressionDataStartIndex;
        }

        /// <summary>
        /// Reads header bytes until the callback returns false and expands each packet into
        /// decompressionDataBuffer from the start index. It returns the number of bytes written.
        /// The output size is not checked, so the caller must know the decoded data fits. Input
        /// that ends inside a packet stops without error, keeping whatever was already written.
        /// </summary>
        public static int Decode(byte[] decompressionDataBuffer, int decompressionDataStartIndex,
            GetNextBytesDelegate GetNextCompressionByte)
        {
            int compressionDataLength;

            int decompressionDataIndex = decompressionDataStartIndex;

            byte compressionCode;

            while (GetNextCompressionByte(out compressionCode))
            {
                // The header is read as a signed byte: 0–127 stay as they are, and 128–255 become
                // -128 to -1.
                compressionDataLength = compressionCode;

                if (compressionDataLength >= 128)
                    compressionDataLength -= 256;

                if (compressionDataLength < 0)
                {
                    // Header 0x80 (-128) carries no data and is skipped. These encoders never
                    // write it, because their longest run uses 0x81.
                    if (compressionDataLength == -128)
                        continue;

                    // A run header of -n repeats the next byte n + 1 times. Example: 0xFE is -2,
                    // so the next byte appears three times.
                    compressionDataLength = -compressionDataLength + 1;

                    // If the run's byte is missing, decoding ends.
                    if (GetNextCompressionByte(out compressionCode) == false)
                    {
                        break;
                    }

                    while (compressionDataLength > 0)
                    {
                        decompressionDataBuffer[decompressionDataIndex++] = compressionCode;
                        --compressionDataLength;
                    }
                }
                else
                {
                    // A literal header n copies the next n + 1 bytes. Example: 02 copies the three
                    // bytes that follow.
                    ++compressionDataLength;

                    while (compressionDataLength > 0)
                    {
                        if (GetNextCompressionByte(out compressionCode) == false)
                        {
                            // The inner loop stops when input runs out. The outer loop's next read
                            // also finds nothing, so decoding ends there.
                            break;
                        }

                        decompressionDataBuffer[decompressionDataIndex++] = compressionCode;
                        --compressionDataLength;
                    }

                }
            }

            return (decompressionDataIndex) - decompressionDataStartIndex;
        }
    }

    /// <summary>
    /// The same encoder as the static callback version, with the byte source as an abstract method.
    /// The output buffer and start index live in protected fields that a derived class must set
    /// before Encode runs, since Encode writes into compressionDataBuffer directly.
    /// </summary>
    abstract class PackbitsEncoder
    {
        protected byte[] compressionDataBuffer;
        protected int compressionDataStartIndex;
        /// <summary>
        /// Encode fills this with the count of bytes written.
        /// </summary>
        protected int compressionDataLength;

        public abstract bool GetNextRawByte(out byte data);

        public int Encode()
        {
            int compressionDataIndex = compressionDataStartIndex;
            int runLength;

            byte RunByte;
            var encodeState = EncodeState.BASE;
            int Literalindex = compressionDataStartIndex;

            byte nextByte;
            // The first byte is read ahead and becomes the first run's byte, as in the static
            // version.
            bool haveByte = GetNextRawByte(out nextByte);

            while (haveByte)
            {
                RunByte = nextByte;
                runLength = 1;

                // The first byte that differs ends the run and is carried into the next pass.
                while ((haveByte = GetNextRawByte(out nextByte)) && RunByte == nextByte)
                {
                    runLength += 1;
                }

                while (true)
                {
                    switch (encodeState)
                    {
                        case EncodeState.BASE:
                            if (runLength > 1)
                            {
                                encodeState = EncodeState.RUN;

                                // Runs over 128 are split into packets with header 129, and the
                                // remainder is handled under RUN.
                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    // 2 copies give 0xFF and 128 give 0x81, because the negated
                                    // value wraps to a byte.
                                    compressionDataBuffer[compressionDataIndex++] = (byte)-(runLength - 1);
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                }
                            }
                            else
                            {
                                // A lone byte opens a literal with header 0 and remembers where
                                // that header sits.
                                Literalindex = compressionDataIndex;
                                compressionDataBuffer[compressionDataIndex++] = 0;
                                compressionDataBuffer[compressionDataIndex++] = RunByte;

                                encodeState = EncodeState.LITERAL;
                            }
                            break;

                        case EncodeState.LITERAL:
                            if (runLength > 1)
                            {
                                // The run is written now, but LITERAL_RUN keeps open the chance of
                                // folding it into the literal.
                                encodeState = EncodeState.LITERAL_RUN;

                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)-(runLength - 1);
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                }
                            }
                            else
                            {
                                // This extends the literal in place. At 127, which is 128 bytes,
                                // the state returns to BASE.
                                ++compressionDataBuffer[Literalindex];
                                if (compressionDataBuffer[Literalindex] == 127)
                                    encodeState = EncodeState.BASE;
                                compressionDataBuffer[compressionDataIndex++] = RunByte;
                            }
                            break;

                        case EncodeState.RUN:
                            // After a run, runs stay runs, and a lone byte starts a literal.
                            if (runLength > 1)
                            {
                                if (runLength > 128)
                                {
                                    compressionDataBuffer[compressionDataIndex++] = 129;
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                    runLength -= 128;
                                    continue;
                                }
                                else
                                {
                                    compressionDataBuffer[compressionDataIndex++] = (byte)-(runLength - 1);
                                    compressionDataBuffer[compressionDataIndex++] = RunByte;
                                }
                            }
                            else
                            {
                                Literalindex = compressionDataIndex;
                                compressionDataBuffer[compressionDataIndex++] = 0;
                                compressionDataBuffer[compressionDataIndex++] = RunByte;

                                encodeState = EncodeState.LITERAL;
                            }
                            break;

                        case EncodeState.LITERAL_RUN:
                            // A two-byte run between literal bytes is folded back into the literal
                            // when the header has room. This saves the header byte a new literal
                            // would need.
                            if (runLength == 1
                                && compressionDataBuffer[compressionDataIndex - 2] == 0xff
                                && compressionDataBuffer[Literalindex] < (126))
                            {
                                compressionDataBuffer[Literalindex] += 2;
                                if (compressionDataBuffer[Literalindex] == 127)
                                    encodeState = EncodeState.BASE;
                                else
                                    encodeState = EncodeState.LITERAL;

                                compressionDataBuffer[compressionDataIndex - 2] = compressionDataBuffer[compressionDataIndex - 1];
                            }
                            else
                            {
                                encodeState = EncodeState.RUN;
                            }
                            // The current run is re-dispatched under the state chosen above.
                            continue;

                        default:
                            break;
                    }
                    break;
                }
            }

            // The written length is stored in compressionDataLength as well as returned.
            return (compressionDataLength = compressionDataIndex - compressionDataStartIndex);
        }

        /// <summary>
        /// Private copy of the encoder states, with the same meanings as in PackbitsCompression.
        /// </summary>
        private enum EncodeState
        {
            BASE = 0,
            LITERAL,
            RUN,
            LITERAL_RUN
        }
        ;
    }

    /// <summary>
    /// The decoding counterpart of PackbitsEncoder. A derived class supplies compressed bytes and
    /// sets the output buffer and start index, and Decode records the decoded length.
    /// </summary>
    abstract class PackbitsDecoder
    {
        protected byte[] decompressionDataBuffer;
        protected int decompressionDataStartIndex;
        protected int decompressionDataLength;

        public abstract bool GetNextCompressionByte(out byte compressionData);

        public int Decode()
        {
            int compressionDataLength;

            int decompressionDataIndex = decompressionDataStartIndex;

            byte compressionCode;

            while (GetNextCompressionByte(out compressionCode))
            {
                compressionDataLength = compressionCode;

                if (compressionDataLength >= 128)
                    compressionDataLength -= 256;

                if (compressionDataLength < 0)
                {
                    // A 0x80 header is a no-op and is skipped.
                    if (compressionDataLength == -128)
                        continue;

                    // Run packet: a header of -n repeats the next byte n + 1 times.
                    compressionDataLength = -compressionDataLength + 1;

                    if (GetNextCompressionByte(out compressionCode) == false)
                    {
                        break;
                    }

                    while (compressionDataLength > 0)
                    {
                        decompressionDataBuffer[decompressionDataIndex++] = compressionCode;
                        --compressionDataLength;
                    }
                }
                else
                {
                    // Literal packet: a header of n copies n + 1 bytes, stopping early if input
                    // ends.
                    ++compressionDataLength;

                    while (compressionDataLength > 0)
                    {
                        if (GetNextCompressionByte(out compressionCode) == false)
                        {
                            break;
                        }

                        decompressionDataBuffer[decompressionDataIndex++] = compressionCode;
                        --compressionDataLength;
                    }

                }
            }

            // The byte count is stored in decompressionDataLength as well as returned.
            return decompressionDataLength = decompressionDataIndex - decompressionDataStartIndex;
        }
    }
}
