using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;

using VeltaDex.Iris;
using VeltaDex.Global;

using VeltaDex.Image;
using VeltaDex.Head;
using System.Xml.Serialization;

namespace VeltaDex.Iris.Head {
    [Serializable]
    public class SequenceMapping {
        [XmlAttribute( AttributeName = "interlace" )]
        public int Interlace;

        [XmlArray( ElementName = "mappings" ), XmlArrayItem( typeof( ResolutionMapping ) )]
        public List<ResolutionMapping> Mappings;

        public SequenceMapping() {
            Mappings = new List<ResolutionMapping>();
        }

        /// <summary>
        /// Resolutions are compared with exact double equality, so the requested value must equal
        /// the stored value exactly. Returns the first match.
        /// </summary>
        public bool GetMapping( double hRes, ref ResolutionMapping retMapping ) {
            foreach ( ResolutionMapping map in Mappings ) {
                if ( map.HorizontalResolution == hRes ) {
                    retMapping = map;
                    return ( true );
                }
            }
            return ( false );
        }
    }

    [Serializable]
    public struct ResolutionMapping {
        [XmlAttribute( AttributeName = "horizontal" )]
        public double HorizontalResolution;
        
        /// <summary>
        /// Not written to XML directly. The enum travels as its name through ForwardString and
        /// ReverseString.
        /// </summary>
        [XmlIgnore]
        public ZenlaVoCE2Sequence Forward;

        [XmlIgnore]
        public ZenlaVoCE2Sequence Reverse;

        [XmlElement( ElementName = "forwardShifts" )]
        public SequenceShifts ForwardShifts;

        [XmlElement( ElementName = "reverseShifts" )]
        public SequenceShifts ReverseShifts;

        [XmlElement( ElementName = "forward" )]
        public string ForwardString {
            get {
                return ( Enum.GetName( typeof( ZenlaVoCE2Sequence ), Forward ) );
            }
            set {
                // Parsing ignores case. An unknown name throws while the file is being read.
                Forward = ( ZenlaVoCE2Sequence )Enum.Parse( typeof( ZenlaVoCE2Sequence ), value, true );
            }
        }

        [XmlElement( ElementName = "reverse" )]
        public string ReverseString {
            get {
                return ( Enum.GetName( typeof( ZenlaVoCE2Sequence ), Reverse ) );
            }
            set {
                Reverse = ( ZenlaVoCE2Sequence )Enum.Parse( typeof( ZenlaVoCE2Sequence ), value, true );
            }
        }
    }

    /// <summary>
    /// This is a printhead collection class, which handles the carriage of ZenlaVo printheads.
    /// </summary>
    public class IrisCarriage : BasePrintheadCollection<IrisZenlaVoPrinthead> {

        public static double CarriageWidthInInches = 12.32; //inches

        protected BooleanSwitch carriageBooleanSwitch;
        protected TextWriterTraceListener carriageTraceListener;
        protected Stopwatch sendStopwatch;
        protected Stopwatch muxStopwatch;

        protected IrisCarriageController carriageControl;

        protected int encoderCountsPerInch = IrisZenlaVoPrinthead.EncoderStepsPerInch;


        protected int firesInThisSwath;
        protected int firesInLastSwath;

        protected ZenlaVoHeadElementCollection headDefinitions;

        public Dictionary<int, SequenceMapping> maps;

        /// <summary>
        /// Shared setup for the public constructor: tracing, the mux buffer pool and the
        /// controller.
        /// </summary>
        private IrisCarriage() {

            carriageBooleanSwitch = new BooleanSwitch( "CarriageTraceSwitch", "Switch for enabling/disabling tracing of carriage operation." );
            carriageTraceListener = new TextWriterTraceListener( @"c:\carriage_trace.txt" );
            carriageTraceListener.TraceOutputOptions = TraceOptions.Timestamp;

            sendStopwatch = new Stopwatch();
            muxStopwatch = new Stopwatch();

            //ZenlaVo wrapper uses 512 for performance reasons
            //Matrix uses 4096 for reasons currently unknown
            usbBlockSizeBytes = 512;
            // Buffers move between muxBuffersAvailable and muxBuffersToSend. MakeCarriageSwath
            // takes one from the pool. Making more than bufferCount swaths without sending empties
            // the pool, and Dequeue then throws.
            bufferCount = 2;

            carriageControl = new IrisCarriageController();

            muxBuffersAvailable.Clear();
            for ( int i = 0; i < bufferCount; i++ ) {
                muxBuffersAvailable.Enqueue( new HeadSwath() );
            }

            //Close all the valves when an instance is created
            for ( int i = 0; i < 6; i++ ) {
                CloseValve( i );
            }
        }

        /// <summary>
        /// Construction with built-in parameter capture
        /// </summary>
        /// <param name="headDefs">This is the printhead descriptors that specify head properties.</param>
        public IrisCarriage( ZenlaVoHeadElementCollection headDefs ) : this() {
            this.headDefinitions = headDefs;
        }

        /// <summary>
        /// This is the method which will transfer an array of bytes to the host controller.
        /// </summary>
        /// <param name="swathData">Array of bytes containing the head swath ready to send
        /// to the controller hardware.  The Printhead will check and adjust the size of
        /// swathData to conform to the USB requirements.</param>
        protected override void XferSwathData( List<Byte> swathData, Int64 dataLength ) {

            sendStopwatch.Reset();
            sendStopwatch.Start();
            // ToArray copies the list, so each send allocates a new array of the full list size.
            carriageControl.SendImageData( swathData.ToArray(), dataLength, usbBlockSizeBytes );
            sendStopwatch.Stop();
            if ( carriageBooleanSwitch.Enabled ) {
                carriageTraceListener.WriteLine( String.Format( "Send of {0} bytes took {1} milliseconds.",
                    dataLength, sendStopwatch.Elapsed.TotalMilliseconds ) );
                carriageTraceListener.Flush();
            }
            // Records the fire count of the swath just sent. MatchHeadLoadWidths sets
            // firesInThisSwath.
            firesInLastSwath = firesInThisSwath;
        }

        protected override void XferSwathData( byte[] swathData, Int64 dataLength ) {

            sendStopwatch.Reset();
            sendStopwatch.Start();
            carriageControl.SendImageData( swathData, dataLength, usbBlockSizeBytes );
            sendStopwatch.Stop();
            if ( carriageBooleanSwitch.Enabled ) {
                carriageTraceListener.WriteLine( String.Format( "Send of {0} bytes took {1} milliseconds.",
                    dataLength, sendStopwatch.Elapsed.TotalMilliseconds ) );
                carriageTraceListener.Flush();
            }
            firesInLastSwath = firesInThisSwath;
        }

        public void PrintInit( int fireFrequency, ColorMap printColorMap, int tripletOffset ) {

            foreach ( IrisZenlaVoPrinthead head in heads ) {
                head.PrintInit( fireFrequency, printColorMap, tripletOffset );
            }
            if ( carriageBooleanSwitch.Enabled ) {
                carriageTraceListener.WriteLine( "---------------PrintInit---------------" );
                carriageTraceListener.Flush();
            }
        }

        public void PrintInit( int fireFrequency, ColorMap printColorMap ) {
            PrintInit( fireFrequency, printColorMap, 0 );
        }

        public void PrintInit( int fireFrequency, int tripletOffset ) {

            foreach ( IrisZenlaVoPrinthead head in heads ) {
                head.PrintInit( fireFrequency, tripletOffset );
            }
            if ( carriageBooleanSwitch.Enabled ) {
                carriageTraceListener.WriteLine( "---------------PrintInit---------------" );
                carriageTraceListener.Flush();
            }
        }

        public void PrintInit( int fireFrequency ) {
            PrintInit( fireFrequency, 0 );
        }

        public double GetFullCarriageHeight() {
            double max = 0;
            for ( int i = 0; i < heads.Count; i++ ) {
                // Only heads at saber angle 270 count. The result is 0 when there are none.
                if ( heads[ i ].SaberAngle == 270 &&
                     heads[ i ].HeadDatum.YForward > max ) {
                    max = heads[ i ].HeadDatum.YForward;
                }
            }
            return max;
        }

        public override void InitHeadLines( Int64 hBytes ) {
            for ( int h = 0; h < heads.Count; h++ ) {
                heads[ h ].InitHeadLines( hBytes );
            }
        }

        public void FillHeadsForSpit( int spitCount ) {
            int color; int j;
            // Visits every head in order. color holds the head count.
            for ( color = heads.Count, j = 0; j < color; j++ ) {
                heads[ j ].FillForIdleSpit( spitCount );
            }
        }

        /// <summary>
        /// This function puts spit data in heads based on ink channel colorvalue
        /// </summary>
        /// <param name="activeColors"></param>
        /// <param name="spitCount"></param>
        public void FillHeadsForSpit( ColorMap activeColors, int spitCount, int spitCountWhite ) {
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                // Active white heads use their own spit count, and other active heads use
                // spitCount. Heads whose color is not in the map get empty spit data instead.
                if ( activeColors.Colors.Contains( head.InkColor ) ) {
                    if ( head.InkColor == "white" ) {
                        head.FillForIdleSpit( spitCountWhite );
                    }
                    else {
                        head.FillForIdleSpit( spitCount );
                    }
                }
                else {
                    head.FillForEmptySpit( spitCount );
                }
            }
        }

        public double GetMaximumXPixelShift() {
            double max = 0;
            double val;
            // Needs at least one head, and takes bits per pixel from the first head only. For
            // example, a maximum of 1200 with 2 bits per pixel returns 600.
            int numBits = heads[ 0 ].BitsPerPixel;
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                val = head.MaximumXPixel;
                if ( val > max ) {
                    max = val;
                }
            }
            max /= numBits;
            return ( max );
        }

        public double GetMinimumXPixelShift() {
            double min = System.Double.MaxValue;
            double val;
            // Needs at least one head. Bits per pixel comes from the first head.
            int numBits = heads[ 0 ].BitsPerPixel;
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                val = head.MaximumXPixel;
                if ( val < min ) {
                    min = val;
                }
            }
            min /= numBits;
            return ( min );
        }

        public double GetMaximumXPixelReverseShift() {
            double max = 0;
            double val;
            // Needs at least one head. Bits per pixel comes from the first head.
            int numBits = heads[ 0 ].BitsPerPixel;
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                val = head.MaximumXPixelReverse;
                if ( val > max ) {
                    max = val;
                }
            }
            max /= numBits;
            return ( max );
        }

        public double GetMinimumXPixelReverseShift() {
            double min = System.Double.MaxValue;
            double val;
            // Needs at least one head. Bits per pixel comes from the first head.
            int numBits = heads[ 0 ].BitsPerPixel;
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                val = head.MaximumXPixelReverse;
                if ( val < min ) {
                    min = val;
                }
            }
            min /= numBits;
            return ( min );
        }

        public void SetHeadVoltages( bool useSevenBit ) {
            // One slot per head address, 0 to 15. Definitions with address 16 or above are
            // skipped. Slot 15 is overwritten below whatever a head set there.
            double[] voltageList = new double[16];

            //Set voltage for heads
            foreach ( ZenlaVoHeadElement headDef in headDefinitions ) {
                if ( headDef.Address < voltageList.Length ) {
                    if ( useSevenBit ) {
                        voltageList[ headDef.Address ] = headDef.FireVoltage7Drop;
                    }
                    else {
                        voltageList[ headDef.Address ] = headDef.FireVoltage1Drop;
                    }
                }
            }

            //High Voltage is always on
            voltageList[ 15 ] = 39;

            carriageControl.VoltageController.SetVoltage( voltageList );
        }

        public Dictionary<int, SequenceMapping> LoadSequences() {
            Dictionary<int, SequenceMapping> rtn = new Dictionary<int, SequenceMapping>();
            // Gives null, not an empty dictionary, when the file is missing, fails to load or
            // holds no mappings. A repeated interlace value throws from Add.
            if ( !File.Exists( IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.SequenceFile ) ) {
                return ( null );
            }
            List<SequenceMapping> maps;
            try {
                maps = XmlFileLoader.LoadFile<SequenceMapping>( IrisGlobalConfigObject.executableFolderPath + IrisGlobalConfigObject.SequenceFile );
            }
            catch ( Exception ) {
                return ( null );
            }
            if ( maps.Count == 0 ) {
                return ( null );
            }
            foreach ( SequenceMapping map in maps ) {
                rtn.Add( map.Interlace, map );
            }
            return rtn;
        }

        /// <summary>
        /// Loads configurations from all heads.  For color maps implemented by heads, select the
        /// waveform specified by the custom array, else select the waveform specified by default by
        /// the Iris Carriage configuration file.
        /// </summary>
        public void LoadWaveforms( PrintMode printMode, WaveformMap waveForm, PrintAlignment printAlignment, bool backwards ) {

            CustomWaveformEntry entry = new CustomWaveformEntry();
            IrisZenlaVoConfigurationGroup waveFormGroup;
            IrisZenlaVoConfigurationGroup customWaveFormGroup;
            IrisZenlaVoHeadConfiguration config;

            ZenlaVoCE2Sequence forwardSequence;
            ZenlaVoCE2Sequence reverseSequence;
            ZenlaVoCE2Sequence swapSequence;

            SequenceShifts forwardShifts;
            SequenceShifts reverseShifts;

            SequenceMapping seqMap;
            ResolutionMapping resMap = new ResolutionMapping();

            byte[] forwardData = null;
            byte[] reverseData = null;
            byte[] swapData = null;

            waveFormGroup = new IrisZenlaVoConfigurationGroup( waveForm.DefaultWaveform );

            // maps must already hold the result of LoadSequences. The print mode's interlace and
            // the waveform resolution must both have a mapping, or this throws before any head is
            // changed.
            if ( maps.ContainsKey( printMode.HorizontalInterlace ) ) {
                seqMap = maps[ printMode.HorizontalInterlace ];
                if ( ! seqMap.GetMapping( waveForm.HResolution, ref resMap ) ) {
                    throw new ArgumentException( string.Format( "No sequence mapping exists for the specified resolution ({0}).", waveForm.HResolution ) );
                }
            }
            else {
                throw new ArgumentException( string.Format( "No sequence mapping exists for the specified print mode ({0}).", printMode.Name ) );
            }

            foreach ( IrisZenlaVoPrinthead head in heads ) {

                // Each head starts again from the default group, so a custom waveform never
                // carries over to the next head.
                customWaveFormGroup = waveFormGroup;

                if ( waveForm.GetCustomWaveform( head.HeadName, ref entry ) ) {
                    if ( entry.CustomWaveform != null && entry.CustomWaveform != "" ) {
                        customWaveFormGroup = new IrisZenlaVoConfigurationGroup( entry.CustomWaveform );
                    }
                }

                config = customWaveFormGroup.GetConfiguration( head.ALNumber );

                // Heads at saber angle 90 take the mapping as it stands. Every other angle swaps
                // forward and reverse for sequences, data and shifts.
                if ( head.SaberAngle == 90 ) {
                    forwardSequence = resMap.Forward;
                    reverseSequence = resMap.Reverse;
                    forwardData = config.GetConfigData( resMap.Forward );
                    reverseData = config.GetConfigData( resMap.Reverse );
                    forwardShifts = resMap.ForwardShifts;
                    reverseShifts = resMap.ReverseShifts;
                }
                else {
                    forwardSequence = resMap.Reverse;
                    reverseSequence = resMap.Forward;
                    forwardData = config.GetConfigData( resMap.Reverse );
                    reverseData = config.GetConfigData( resMap.Forward );
                    forwardShifts = resMap.ReverseShifts;
                    reverseShifts = resMap.ForwardShifts;
                }

                // backwards swaps once more. For example, a head at angle 270 printing backwards
                // ends up with the mapping's own forward set in its forward slot.
                if ( backwards ) {
                    swapSequence = forwardSequence;
                    forwardSequence = reverseSequence;
                    reverseSequence = swapSequence;
                    swapData = forwardData;
                    forwardData = reverseData;
                    reverseData = swapData;
                    SequenceShifts swapShifts = forwardShifts;
                    forwardShifts = reverseShifts;
                    reverseShifts = swapShifts;
                }

                head.LoadConfigurationData( forwardData, reverseData,
                                            forwardSequence, reverseSequence, forwardShifts, reverseShifts );
            }
        }

        /// <summary>
        /// This method controls the carriage position.
        /// </summary>
        /// <param name="inches">Distance shift from the host (0,0) position to get the carriage to the desired
        /// position.  Positive values will shift the passes towards a direction where the carriage will travel.</param>
        public virtual void SetCarriagePositionInches( double inches ) {
            //send inches * encoderCountsPerInch in host to set the carriage position
            int counts = ( int )( encoderCountsPerInch * inches );
            carriageControl.SetCarriagePositionCounts( counts );
        }

        /// <summary>
        /// This method returns the carriages current position in inches.
        /// </summary>
        /// <returns>Position in inches of the carriage.</returns>
        public virtual double GetCarriagePositionInches() {
            //get carriage position counts from host and return counts/encoderCountsPerInch            
            int counts = carriageControl.GetCarriagePositionCounts();
            return ( double )( counts ) / ( double )( encoderCountsPerInch );
        }

        public double GetForwardEffectiveCarriageWidthInches() {
            // Returns Double.MinValue when there are no heads.
            double max = System.Double.MinValue;
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                if ( head.HeadDatum.XForward > max )
                    max = head.HeadDatum.XForward;
            }
            return max;
        }

        public double GetReverseEffectiveCarriageWidthInches() {
            // Returns Double.MinValue when there are no heads.
            double max = System.Double.MinValue;
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                if ( head.HeadDatum.XReverse > max ) {
                    max = head.HeadDatum.XReverse;
                }
            }
            return max;
        }


        public void SetPrintTriggerPoints( double forwardTriggerPoint, double reverseTriggerPoint ) {
            //send triggerPoint * encoderCountsPerInch to host set the forward page trigger 
            int forward = ( int )( encoderCountsPerInch * forwardTriggerPoint );
            int reverse = ( int )( encoderCountsPerInch * reverseTriggerPoint );
            carriageControl.SetPrintStartPositions( forward, reverse );
        }

        public void OpenValve( int valveNumber ) {
            carriageControl.ValveEnable( valveNumber, true );
        }

        public void CloseValve( int valveNumber ) {
            carriageControl.ValveEnable( valveNumber, false );
        }

        /// <summary>
        /// MatchHeadLoadWidths
        /// This function matches header loads so that every head has the same number of load columns.  Do it here so individual
        /// heads don't pollute themselves.  The carriage is the only isntance that does not have to worry about bits per pixel
        /// issued with the Xaars.
        /// </summary>
        protected override int MatchHeadLoadWidths() {
            // Every head is padded up to the longest head's load count. Each load is
            // BytesPerHeadLoad + 1 bytes long, and byte 0 is rewritten with the head address,
            // padded loads included.
            int loadColumns = 0;
            int headCount = heads.Count;
            for ( int i = 0; i < headCount; i++ ) {
                if ( heads[ i ].Loads.Count > loadColumns ) {
                    loadColumns = heads[ i ].Loads.Count;
                }
            }
            for ( int i = 0; i < headCount; i++ ) {
                int loadsToPad = loadColumns - ( heads[ i ].Loads.Count );
                byte headAddress = ( byte )heads[ i ].Address;
                HeadSwath headLoads = heads[ i ].Loads;
                heads[ i ].Loads.PadHeadLoads( loadsToPad, heads[ i ].BytesPerHeadLoad + 1 );
                for ( int j = 0; j < headLoads.Count; j++ ) {
                    headLoads[ j ][ 0 ] = headAddress;
                }
            }

            // This count becomes firesInLastSwath once the swath is sent.
            firesInThisSwath = loadColumns;
            return ( loadColumns );
        }

        /// <summary>
        /// This is where we'll fill the pages with images from the heads' image cache data.
        /// </summary>
        /// <param name="imgCache">Image cache object containing image data to print</param>
        /// <param name="maskCache">Image mask cache object telling us when to fire which nozzles</param>
        /// <param name="maskLineIndex">Line to read in the mask cache</param>
        /// <param name="firstLineA">Image line for the first pass aka ODD lines</param>
        /// <param name="lastLineA">Image line for the last pass of first pass aka ODD lines</param>
        /// <param name="firstLineB">Image line for the first pass aka EVEN lines</param>
        /// <param name="lastLineB">Image line for the last pass of first pass aka EVEN lines</param>
        /// <param name="reversePass">this is false if forward pass, true if reverse pass</param>
        public void FillHeadsFromCache( ImageCache imgCache, ImageCache maskCache, int maskLineIndex,
                                        int firstLineA, int lastLineA, int firstLineB, int lastLineB, bool reversePass, bool stripEvenOdd, int evenOddPhase ) {
            int numHeads = heads.Count;
            for ( int i = 0; i < numHeads; i++ ) {


                heads[ i ].FillFromImageCache( imgCache, maskCache, maskLineIndex,
                                               firstLineA, lastLineA,
                                               firstLineB, lastLineB,
                                               reversePass, stripEvenOdd, evenOddPhase );
            }
        }

        /// <summary>
        /// This is where we'll fill the pages with images from the heads' image cache data,
        /// using the first mask of the phase mask collection.
        /// </summary>
        /// <param name="imgCache">Image cache object containing image data to print</param>
        /// <param name="phaseMaskSource">Phase mask collection telling us when to fire which nozzles</param>
        /// <param name="reversePass">this is false if forward pass, true if reverse pass</param>
        public void FillHeadsFromCache( ImageCache imgCache, PhaseMaskCollection phaseMaskSource, int swathNumber,
                                        int hInterleave, int numPasses, double imgVerticalDPI,
                                        int firstNozzleA, int lastNozzleA, int firstNozzleB, int lastNozzleB,
                                        bool reversePass, bool stripEvenOdd, int evenOddPhase
            ) {
            // Always uses the first mask and mask line 0.
            int maskIndex = 0;
            FillHeadsFromCache( imgCache, phaseMaskSource[ maskIndex ], 0,
                                firstNozzleA, lastNozzleA,
                                firstNozzleB, lastNozzleB,
                                reversePass, stripEvenOdd, evenOddPhase );
        }

        public override int MakeCarriageSwath( bool reversePass ) {

            //Start with an empty head load header which we have to fill in
            HeadSwath muxOutBuffer = muxBuffersAvailable.Dequeue();

            //This will adjust the head load width if necessary, and return the resulting page width
            int pageWidth = MatchHeadLoadWidths();

            MuxHeadLoads( muxOutBuffer, reversePass, pageWidth );
            muxBuffersToSend.Enqueue( muxOutBuffer );

            return ( pageWidth );
        }

        protected override void MuxHeadLoads( HeadSwath muxOutBuffer, Boolean reverse, int fires ) {
            // One load per head per fire. For example, 1000 fires with 8 heads gives 8000 loads.
            // Load size comes from the first head.
            int loadColumnsTotal = fires * heads.Count;
            int bytesPerHeadLoad = heads[ 0 ].BytesPerHeadLoad + 1;

            muxStopwatch.Reset();
            muxStopwatch.Start();

            //Now tell all the heads to reverse what they need to reverse.
            foreach ( IrisZenlaVoPrinthead head in heads ) {
                head.Loads.SetReversed( reverse );
            }

            //Start with an empty swath of the right number of blank loads
            if ( muxOutBuffer.Count < loadColumnsTotal ) {
                muxOutBuffer.PadHeadLoads( loadColumnsTotal - muxOutBuffer.Count, bytesPerHeadLoad );
            }
            else if ( muxOutBuffer.Count > loadColumnsTotal ) {
                muxOutBuffer.RemoveHeadLoads( muxOutBuffer.Count - loadColumnsTotal );
            }
            muxOutBuffer.BlankLoads();

            //Fill in the carriage swath's header
            ConstructCarriageSwathHeader( muxOutBuffer, reverse, loadColumnsTotal );


            //Now take the loads from each head and copy them into the appropriate spot
            //in the swath column.
            int swathColumn, headIndex;

            //We'll do in column-major order - the first column is all 8 stage 1 headloads,
            //followed by all 8 stage 2 headloads, and so on for each stage and column.
            for ( swathColumn = 0; swathColumn < fires; swathColumn++ ) {
                for ( headIndex = 0; headIndex < heads.Count; headIndex++ ) {
                    // Output index is column * heads + head. For example, column 2 and head 3 with
                    // 8 heads gives 19.
                    heads[ headIndex ].Loads[ swathColumn ].CopyTo( muxOutBuffer[ ( swathColumn * heads.Count ) + headIndex ].LoadData, 0 );
                }
            }

            muxStopwatch.Stop();

            if ( carriageBooleanSwitch.Enabled ) {
                carriageTraceListener.WriteLine( String.Format( "Muxing of {0} fires took {1} milliseconds.",
                    fires, muxStopwatch.Elapsed.TotalMilliseconds ) );
                carriageTraceListener.Flush();
            }
        }


        /// <summary>
        /// Layout: 4 bytes of 0x00, 4 bytes of 0xFF, the compat byte, head count, header size,
        /// bytes per load as 2 bytes little-endian, then fires as 4 bytes little-endian, followed
        /// by every head's own header. MuxHeadLoads passes its total load count as fires. The
        /// single-byte fields keep only the low 8 bits.
        /// </summary>
        protected override void ConstructCarriageSwathHeader( HeadSwath muxOutBuffer, bool reversePass, int fires ) {
            byte compatBits = 0;

            muxOutBuffer.Header = new List<byte>();

            for ( int i = 0; i < 4; i++ ) {
                muxOutBuffer.Header.Add( ( byte )0x00 );
            }
            for ( int i = 0; i < 4; i++ ) {
                muxOutBuffer.Header.Add( ( byte )0xFF );
            }

            //Compatability bits currently hardcoded; second speed, compression all off.
            compatBits |= ( 1 << 4 );
            if ( reversePass ) {
                compatBits |= ( 1 << 1 );
            }
            else {
                compatBits |= ( 1 << 0 );
            }

            muxOutBuffer.Header.Add( compatBits );
            muxOutBuffer.Header.Add( ( byte )( heads.Count ) );

            //Take header length and head load byte length from the printheads.
            //At some point we should verify that all heads have the same specs here.
            muxOutBuffer.Header.Add( ( byte )( heads[ 0 ].HeaderSize ) );

            muxOutBuffer.Header.Add( ( byte )( heads[ 0 ].BytesPerHeadLoad & 0xFF ) );
            // Little-endian, for example 300 becomes 0x2C then 0x01.
            muxOutBuffer.Header.Add( ( byte )( ( heads[ 0 ].BytesPerHeadLoad >> 8 ) & 0xFF ) );

            for ( int i = 0; i < 4; i++ ) {
                // Little-endian, for example 8000 becomes 0x40, 0x1F, 0x00, 0x00.
                muxOutBuffer.Header.Add( ( byte )( fires >> ( i * 8 ) ) );
            }

            for ( int i = 0; i < heads.Count; i++ ) {
                muxOutBuffer.Header.AddRange( heads[ i ].GetHeadSwathHeader() );
            }
        }

        /// <summary>
        /// Static, so every instance shares these buffers. Both are allocated once when the type
        /// loads.
        /// </summary>
        private static long bufferLength = 130023424L;
        private static byte[] fullTableSwathBuffer = new byte[ bufferLength ]; //very specific sizing here
        private static long compressBufferLength = 83886080L;
        private static byte[] compressBuffer = new byte[ compressBufferLength ]; //may be too big but is needed

        private static void ClearStaticBuffer( byte[] buffer, Int64 length ) {
            unsafe {
                // length must not exceed the array length. An empty array throws on buffer[0].
                fixed ( byte* pBuffer = &buffer[ 0 ] ) {
                    for ( byte* pDataStart = pBuffer; pDataStart < pBuffer + length; pDataStart++ ) {
                        *pDataStart = 0x00;
                    }
                }
            }
        }

        private int CompressCarriageSwath( byte[] swathBuffer, Int64 dataLength ) {

            ClearStaticBuffer( compressBuffer, compressBufferLength );

            int i;

            // The compressed block starts with 4 bytes of 0x00 and 4 bytes of 0xEE. Bytes 8 to 11
            // hold the encoded length, and the data follows from byte 12.
            for ( i = 0; i < 8; i++ ) {
                if ( i < 4 ) {
                    compressBuffer[ i ] = 0x00;
                }
                else {
                    compressBuffer[ i ] = 0xEE;
                }
            }

            // dataLength is cast to int, so it must stay below 2^31.
            int newCompressedLength = PackbitsCompression.Encode( compressBuffer, 12, swathBuffer, ( int )( dataLength ) );
      

            //fill the new swath length in
            for ( i = 0; i < 4; i++ ) {
                compressBuffer[ i + 8 ] = ( byte )( newCompressedLength >> ( i * 8 ) );
            }
            // The returned length counts the 12 header bytes, and it is the count passed to the
            // transfer.
            newCompressedLength += 12;
            if ( newCompressedLength > compressBufferLength )
                throw new ArgumentOutOfRangeException( "compress buffer overflow" );

            return ( newCompressedLength );
        }

        public override void SendCarriageSwath() {
            SendCarriageSwath( false, "" );
        }

        public void SendCarriageSwath( bool dumpSwath, string fileName ) {

            if ( muxBuffersToSend.Count > 0 ) {
                sendStopwatch.Reset();
                sendStopwatch.Start();

                //Start with a clean slate of blank head load data
                ClearStaticBuffer( fullTableSwathBuffer, bufferLength );
                HeadSwath sendBuffer = muxBuffersToSend.Dequeue();
                int totalHeadLoads = sendBuffer.Count;
                int carriageHeaderCount = sendBuffer.Header.Count;
                // Assumes every load is as long as the first. An empty swath throws on index 0.
                Int64 dataLength = carriageHeaderCount + ( ( sendBuffer.Count * sendBuffer[ 0 ].LoadData.Length ) );
                unsafe {
                    fixed ( byte* pBuffer = &fullTableSwathBuffer[ 0 ] ) {
                        byte* pData;
                        int i;

                        //Start by copying in the head swath header
                        for ( pData = pBuffer, i = 0; i < carriageHeaderCount; i++, pData++ ) {
                            *pData = sendBuffer.Header[ i ];
                        }

                        //Next, grab the head loads one by one and copy them in.
                        for ( int headLoadIndex = 0; headLoadIndex < totalHeadLoads; headLoadIndex++ ) {
                            int loadLength = sendBuffer[ headLoadIndex ].LoadData.Length;
                            fixed ( byte* pHeadData = &( sendBuffer[ headLoadIndex ].LoadData[ 0 ] ) ) {
                                // The copy stops at the end of the buffer, and an oversized swath
                                // is reported by the check after the dump.
                                for ( Byte* pLoad = pHeadData;
                                      pLoad < pHeadData + loadLength && pData < pBuffer + bufferLength;
                                      pLoad++, pData++ ) {
                                    *pData = *pLoad;
                                }
                            }
                        }
                    }
                }

                sendStopwatch.Stop();

                if ( dumpSwath && fileName != null && fileName != "" ) {
                    FileStream fs = new FileStream( fileName, FileMode.Create, FileAccess.Write );
                    BinaryWriter br = new BinaryWriter( fs );
                    // Writes the whole buffer, not just dataLength bytes.
                    br.Write( fullTableSwathBuffer );
                    br.Close();
                    fs.Close();

                }

                if ( dataLength > bufferLength ) {
                    throw new ArgumentOutOfRangeException( "full table buffer overflow" );
                }

                int compressedLength = CompressCarriageSwath( fullTableSwathBuffer, dataLength );

                if ( carriageBooleanSwitch.Enabled ) {
                    carriageTraceListener.WriteLine(
                        String.Format( "Original size:  {0} bytes - Compressed size:  {1} bytes.",
                                       dataLength, compressedLength ) );
                    carriageTraceListener.Flush();
                }

                XferSwathData( compressBuffer, compressedLength );
                // The buffer returns to the pool only after a send finishes. If anything above
                // throws, it is in neither queue.
                muxBuffersAvailable.Enqueue( sendBuffer );
            }
        }

        public IrisCarriageController CarriageController {
            get {
                return ( carriageControl );
            }
        }
    }

}
