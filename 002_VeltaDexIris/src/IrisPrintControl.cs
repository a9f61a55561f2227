/*
 * Runs a sequence of print layers on a background thread, driving the gantry and carriage pass by
 * pass while five worker threads prepare swath data. For each layer the control thread resets the
 * carriage buffers, builds the image cache and phase mask, and computes the move geometry. It then
 * starts the workers, which hand data along through auto-reset wait handles: cache fill, then head
 * fill, then transpose, then carriage swath build, with a separate thread sending finished swaths.
 * The shared counters swathsBuilt and swathsOnCarriage connect that pipeline to the pass loop.
 * Gantry destinations in inches become motor counts by interpolating a gantry profile, and a
 * finally block shuts down each layer before one end-of-print event is raised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using VeltaDex.Motion;

using VeltaDex.Image;
using VeltaDex.Global;
using VeltaDex.Print;
using VeltaDex.Iris.Head;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Dispose stops the threads this class created but never disposes the motion, carriage or
    /// tending objects handed to the constructor, so the caller keeps ownership of them.
    /// </summary>
    public class IrisPrintControl : IDisposable, VeltaDex.Global.ILog
    {
        private static object printSyncLock = new object();

        #region class members
        private long previousGantryDestinationMicrons;
        /// <summary>
        /// Set on every CalculateMotorCount call to the rounded encoder destination of the X axis,
        /// before any profile lookup.
        /// </summary>
        public long XPreviousMicronDestination;
        /// <summary>
        /// The Y counterpart of XPreviousMicronDestination, which also includes the orthogonality
        /// offset. With an offset of 50 it is always 50 greater than the X value from the same
        /// call.
        /// </summary>
        public long YPreviousMicronDestination;

        IrisDMCMotion          motion;
        IrisCarriage           carriage;
        /// <summary>
        /// Holds a private copy of the profile. CalculateMotorCount walks it assuming encoder
        /// positions rise with the index, and it needs at least two entries so that an index and
        /// the one after it both exist.
        /// </summary>
        List<IrisGantryProfilePosition> gantryProfile;
        ZenlaVoTending tendingManager;

        /// <summary>
        /// Scales the gantry distance derived from the line accumulator in StartPrintPass, where
        /// 1.0 means no scaling. With 1.01, 600 accumulated lines at 300 dpi move 2.02 inches
        /// instead of 2.
        /// </summary>
        private double mediaAdvanceAdjustment;
        /// <summary>
        /// Added in full to the right print trigger and by half to the right gantry trigger in
        /// InitMoveBlock. PrintControl overwrites it from each layer's PrintAlignment before that
        /// layer's move block is built.
        /// </summary>
        private double rightLeftAdjustment;
        /// <summary>
        /// Ends the pass loop and the cure passes. StopPrint, StartPrint, LogMotionError and every
        /// caught print exception set it, and its value at the end selects which end event is
        /// raised.
        /// </summary>
        private bool stopFlag;
        /// <summary>
        /// Exposed through Printing. It is true from the start of PrintControl until just before
        /// the end events are raised.
        /// </summary>
        private bool printThreadRunning;
        /// <summary>
        /// The exit flag for the worker threads. Each worker checks it after every wait, and
        /// PrintControl clears it at the start of each layer because the previous layer's finally
        /// block sets it.
        /// </summary>
        private bool threadStopFlag;
        private bool useWhiteMask;
        private bool rightLeftHasChanged;

        /// <summary>
        /// Counts swaths sent to the carriage but not yet printed. SendSwathThreadRun increments it
        /// and stops sending at 5, the print loop decrements it after the last drop of a pass, and
        /// FirePrePrintSpitSwath decrements it once for the spit swath.
        /// </summary>
        int swathsOnCarriage;
        /// <summary>
        /// Counts swaths built but not yet started as a pass. CarriageSwathThreadRun increments it,
        /// while StartPrintPass and FirePrePrintSpitSwath decrement it. The print loop ends when it
        /// reaches zero or below.
        /// </summary>
        int swathsBuilt;

        /// <summary>
        /// Added to the Y destination only, in encoder units, every time PrintControl or
        /// StartPrintPass converts a gantry position to motor counts.
        /// </summary>
        int gantryOrthagonalityMicronAdjustment;

        /// <summary>
        /// Recomputed per layer by GetExpectedPasses. The finally block compares it with the actual
        /// pass count to report a print that ended too early.
        /// </summary>
        public int expectedPasses;
        /// <summary>
        /// Set only by motion controller failures. It suppresses cure passes and carriage homing,
        /// and it turns the end event into FatalPrintErrorEvent.
        /// </summary>
        public bool printMotionErrorFlag;

        /// <summary>
        /// Runs PrintControl. StartPrint and Dispose join it, and StopPrint only checks that it is
        /// alive.
        /// </summary>
        Thread printControlThread;
        Thread cacheFillThread;
        Thread headFillThread;
        Thread headSwathThread;
        Thread carriageSwathThread;
        Thread sendSwathThread;

        /// <summary>
        /// Each handle is auto-reset, so one Set releases exactly one waiter, or stays set until
        /// one arrives. This handle carries cache fill to head fill: it is set once after InitCache
        /// and again after each cache update that leaves lines in the cache.
        /// </summary>
        EventWaitHandle sigCacheFillDone;

        /// <summary>
        /// Head fill sets both of these after filling the heads. The first wakes cache fill to
        /// retire lines and refill, and the second wakes transpose to read the freshly filled
        /// heads.
        /// </summary>
        EventWaitHandle sigHeadFillDoneStartCacheFill;
        EventWaitHandle sigHeadFillDoneStartTranspose;
        /// <summary>
        /// Transpose sets the first of these so head fill may overwrite the heads, and the second
        /// so the swath builder may mux the transposed data. The swath builder then sets
        /// sigMuxDoneStartTranspose so transpose may run again.
        /// </summary>
        EventWaitHandle sigTransposeDoneStartHeadFill;
        EventWaitHandle sigTransposeDoneStartMux;
        EventWaitHandle sigMuxDoneStartTranspose;

        /// <summary>
        /// PrintControl resets this handle, raises PrintInitEvent or PrintHeadSetupEvent, and waits
        /// on it. A subscriber, StopPrint or StartPrint must Set it, otherwise the print thread
        /// stays blocked at that step.
        /// </summary>
        public readonly EventWaitHandle PrePrintInitFinished;

        /// <summary>
        /// When true, PrintControl sleeps for PrintTempDelay after every completed print pass.
        /// </summary>
        public bool DoPrintTempDelay;
        public TimeSpan PrintTempDelay;
        /// <summary>
        /// The interval of the one-shot timer started after the head heaters are switched off for a
        /// non-test layer. When it elapses, heaterEnableTimer_Elapsed asks the tending manager to
        /// reset the heater board.
        /// </summary>
        public TimeSpan PrintHeaterDisableDuration;

        /// <summary>
        /// Assigned just before each layer's pass loop, so the elapsed time in the finish message
        /// runs from the start of the last layer.
        /// </summary>
        public DateTime startTime;

        private StreamWriter gantryDump;
        #endregion

        #region public print event handlers
        /// <summary>
        /// These events are raised on the print control thread, or on whichever thread calls
        /// LogMotionError or FireLogEvent. Handlers that touch a UI must marshal the call
        /// themselves.
        /// </summary>
        public event EventHandler<PrintEventArgs>       PrintStartedEvent;
        public event EventHandler<PrintEventArgs>       PrintFinishedEvent;
        public event EventHandler<PrintEventArgs>       PrintStoppedEvent;
        public event EventHandler<PrintEventArgs>       PrintErrorEvent;
        /// <summary>
        /// Raised instead of PrintErrorEvent when printMotionErrorFlag is set, that is, after a
        /// motion controller exception or a failed carriage homing.
        /// </summary>
        public event EventHandler<PrintEventArgs>       FatalPrintErrorEvent;
        /// <summary>
        /// Handlers for this event and PrintHeadSetupEvent hold up the print until they Set
        /// PrePrintInitFinished.
        /// </summary>
        public event EventHandler<PrintInitEventArgs>   PrintInitEvent;
        public event EventHandler<PrintInitEventArgs>   PrintHeadSetupEvent;
        /// <summary>
        /// Raised after every print pass and every cure pass with null event arguments.
        /// </summary>
        public event EventHandler                       PrintPassFinishedEvent;
        public event EventHandler                       PrintTooLongEvent;
        public event LogEventDelegate<LogEventArgs>     LogEvent;
        /// <summary>
        /// Raised with null arguments by LogMotionError.
        /// </summary>
        public event EventHandler                       PrintAlarmEvent;

        /// <summary>
        /// Holds the message of the most recent caught exception, which is inserted into
        /// PrintErrorEvent and FatalPrintErrorEvent.
        /// </summary>
        private string lastErrorMessage = "";
        #endregion

        private string dumpFileFront = "";

        /// <summary>
        /// Constructs a print control, and will configure the hardware as needed.
        /// </summary>
        /// <param name="motionControl">the motion controller, fully configured</param>
        /// <param name="carriageControl">the carriage controller, fully configured</param>
        /// <param name="profile">the gantry profile used for orthoganality correction</param>
        public IrisPrintControl(IrisDMCMotion motionControl, ZenlaVoTending tendingManager, IrisCarriage carriageControl, List<IrisGantryProfilePosition> profile)
        {
            this.motion = motionControl;
            this.tendingManager = tendingManager;
            this.carriage = carriageControl;
            // Copies the list so later changes to the caller's list do not shift the profile,
            // though the entries themselves are shared.
            this.gantryProfile = new List<IrisGantryProfilePosition>(profile);

            // init adjustment factors
            rightLeftAdjustment  = 0.0;
            // Starts at 1.0 so gantry advances are unscaled until MediaAdvanceAdjustment is set.
            mediaAdvanceAdjustment = 1.0;

            // Every handshake handle starts unset, so each worker blocks on its first wait until
            // the thread before it in the chain signals.
            sigCacheFillDone                 = new EventWaitHandle(false, EventResetMode.AutoReset);

            sigHeadFillDoneStartCacheFill    = new EventWaitHandle(false, EventResetMode.AutoReset);
            sigHeadFillDoneStartTranspose    = new EventWaitHandle(false, EventResetMode.AutoReset);
            sigTransposeDoneStartHeadFill    = new EventWaitHandle(false, EventResetMode.AutoReset);
            sigTransposeDoneStartMux         = new EventWaitHandle(false, EventResetMode.AutoReset);
            sigMuxDoneStartTranspose         = new EventWaitHandle(false, EventResetMode.AutoReset);

            // Also auto-reset, so each WaitOne in PrintControl consumes exactly one Set from a
            // handler.
            PrePrintInitFinished             = new EventWaitHandle(false, EventResetMode.AutoReset);

            stopFlag                         = false;
            printThreadRunning               = false;
            threadStopFlag                   = false;
            useWhiteMask                     = false;
            rightLeftHasChanged              = false;
        }

        /// <summary>
        /// Aborts current print threads and release motion control/internal resources.  You should
        /// not attempt to continue using this object if this method is called or if this object is disposed
        /// of otherwise.
        /// </summary>
        public void Dispose()
        {
            // The flags are set first so any worker that survives the abort still leaves its loop.
            // Workers that were never started are skipped, and each started one is aborted and
            // then joined.
            stopFlag = true;
            threadStopFlag = true;

            if ((cacheFillThread != null) && (cacheFillThread.ThreadState != System.Threading.ThreadState.Unstarted))
            {
                cacheFillThread.Abort();
                cacheFillThread.Join();
            }
            if ((headFillThread != null) && (headFillThread.ThreadState != System.Threading.ThreadState.Unstarted))
            {
                headFillThread.Abort();
                headFillThread.Join();
            }
            if ((headSwathThread != null) && (headSwathThread.ThreadState != System.Threading.ThreadState.Unstarted))
            {
                headSwathThread.Abort();
                headSwathThread.Join();
            }
            if ((carriageSwathThread != null) && (carriageSwathThread.ThreadState != System.Threading.ThreadState.Unstarted))
            {
                carriageSwathThread.Abort();
                carriageSwathThread.Join();
            }
            if ((sendSwathThread != null) && (sendSwathThread.ThreadState != System.Threading.ThreadState.Unstarted))
            {
                sendSwathThread.Abort();
                sendSwathThread.Join();
            }
            // The control thread is tested only for null, because StartPrint starts it as soon as
            // it is created.
            if (printControlThread != null)
            {
                printControlThread.Abort();
                printControlThread.Join();
            }
        }

        /// <summary>
        /// Updates the gantry profile used for orthogonality correction.
        /// </summary>
        /// <param name="profile">new orthogonality correction gantry position list</param>
        public void SetNewGantryProfile(List<IrisGantryProfilePosition> profile)
        {
            // Later CalculateMotorCount calls use this copy, and any pass already started keeps
            // the motor counts it was given.
            this.gantryProfile = new List<IrisGantryProfilePosition>(profile);
        }

        /// <summary>
        /// Each event has a pair of raisers: the short form passes this as sender, and the long
        /// form checks for subscribers before invoking.
        /// </summary>
        private void FirePrintInitEvent(PrintInitEventArgs e)
        {
            FirePrintInitEvent(this, e);
        }

        private void FirePrintInitEvent(object sender, PrintInitEventArgs e)
        {
            if (PrintInitEvent != null) PrintInitEvent(sender, e);
        }

        private void FirePrintHeadSetupEvent(PrintInitEventArgs e)
        {
            FirePrintHeadSetupEvent(this, e);
        }

        private void FirePrintHeadSetupEvent(object sender, PrintInitEventArgs e)
        {
            if (PrintHeadSetupEvent != null) PrintHeadSetupEvent(sender, e);
        }

        private void FirePrintStartedEvent(PrintEventArgs e)
        {
            FirePrintStartedEvent(this, e);
        }

        private void FirePrintStartedEvent(object sender, PrintEventArgs e)
        {
            if (PrintStartedEvent != null) PrintStartedEvent(sender, e);
        }

        private void FirePrintFinishedEvent(PrintEventArgs e)
        {
            FirePrintFinishedEvent(this, e);
        }

        private void FirePrintFinishedEvent(object sender, PrintEventArgs e)
        {
            if (PrintFinishedEvent != null) PrintFinishedEvent(sender, e);
        }

        private void FirePrintStoppedEvent(PrintEventArgs e)
        {
            FirePrintStoppedEvent(this, e);
        }

        private void FirePrintStoppedEvent(object sender, PrintEventArgs e)
        {
            if (PrintStoppedEvent != null) PrintStoppedEvent(sender, e);
        }

        private void FirePrintErrorEvent(PrintEventArgs e)
        {
            FirePrintErrorEvent(this, e);
        }

        private void FirePrintErrorEvent(object sender, PrintEventArgs e)
        {
            if (PrintErrorEvent != null) PrintErrorEvent(sender, e);
        }

        private void FireFatalPrintErrorEvent(PrintEventArgs e)
        {
            FireFatalPrintErrorEvent(this, e);
        }

        private void FireFatalPrintErrorEvent(object sender, PrintEventArgs e)
        {
            if (FatalPrintErrorEvent != null) FatalPrintErrorEvent(sender, e);
        }

        private void FirePrintPassFinishedEvent()
        {
            // Pass-finished events always carry null arguments.
            FirePrintPassFinishedEvent(this, null);
        }

        private void FirePrintPassFinishedEvent(object sender, System.EventArgs e)
        {
            if (PrintPassFinishedEvent != null) PrintPassFinishedEvent(sender, e);
        }

        private void FirePrintTooLongEvent()
        {
            if (PrintTooLongEvent != null) PrintTooLongEvent(this, null);
        }

        public void FireLogEvent(LogEventArgs e)
        {
            if (LogEvent != null) LogEvent(this, e);
        }

        /// <summary>
        /// Wraps the parameters in a LogEventArgs and raises it only when LogEvent has subscribers.
        /// </summary>
        public void FireLogEvent(string eventSource, string eventMessage, EventLogEntryType eventEntryType, int id, short eventCategory, bool statusDisplay)
        {
            if (LogEvent != null) LogEvent(this, new LogEventArgs(eventSource, eventMessage, eventEntryType, id, eventCategory, statusDisplay));
        }

        /// <summary>
        /// Starts a single print with the given parameters.  The initial interleave phases are precalculated
        /// while the print is executing to minimize extra overhead and memory consumption.  This should increase
        /// the responsiveness of the calling GUI by a significant amount thanks to accessing disk seeks much
        /// less frequently.
        /// 
        /// The MUX thread will pad queued segments with blank lines if there's not enough image data left at the
        /// beginning or end of the print to transpose enough data to feed all of the print heads.  You should make
        /// sure you pad the beginning of your print through the PrintLayout class or some downstream code otherwise
        /// lines will be missing from the image at the beginning.
        /// </summary>
        /// <param name="printInfo">the print to execute</param>
        public void StartPrint(IEnumerable<SinglePrintInfo> printInfo)
        {
            // stop old threat!
            // warning:  this means that the app may provide two overlapping event streams
            //           from overlapping torches!!!
            if ((printControlThread != null) && printControlThread.IsAlive)
            {
                // Stopping the running print sets both flags and releases PrePrintInitFinished in
                // case that thread is waiting for the GUI. Join then blocks the caller until the
                // old thread has run its cleanup, including any homing move.
                stopFlag = true;
                threadStopFlag = true;
                PrePrintInitFinished.Set();
                printControlThread.Join();
            }

            // The lambda captures printInfo, so a lazily built sequence is enumerated on the print
            // thread, one layer at a time.
            printControlThread = new Thread(() => PrintControl(printInfo));
            printControlThread.Name = "PrintControlThread";
            printControlThread.Priority = ThreadPriority.AboveNormal;
            printControlThread.Start();
        }

        private void CacheFillThreadRun(ImageCache imgCache, PhaseMaskCollection phaseMask, PrintMode pMode, Mask printMask, int prependLineCount)
        {
            // Follows the control-block chain in step with head fill, so the lines retired after
            // each pass match the block just printed.
            int curCtrlBlock = 0;
            
            // Prefill the image cache so we will be ready for a print when the heads are filled
            InitCache(imgCache, phaseMask, prependLineCount, printMask);
            // This first Set stays pending until head fill, after the spit swath, reaches its
            // first wait on sigCacheFillDone.
            sigCacheFillDone.Set();

            while (!threadStopFlag)
            {
                // wait for start signal from head fill thread
                sigHeadFillDoneStartCacheFill.WaitOne();
                // After cleanup sets every handle, the flag is already true, so the thread returns
                // instead of touching the cache.
                if (threadStopFlag)
                {
                    return;
                }

                #region Update the image cache
                // Retires the current block's PostPrintImageAdvance lines and advances the phase
                // mask to match, then moves to that block's successor.
                UpdateImageCache(imgCache, phaseMask, pMode.ControlBlockList[curCtrlBlock].PostPrintImageAdvance, printMask);

                curCtrlBlock = pMode.ControlBlockList[curCtrlBlock].NextControlBlockIndex;
                #endregion

                // signal that the cache is ready to be read from
                if (imgCache.LinesInCache > 0)
                {
                    sigCacheFillDone.Set();
                }
                else
                {
                    // just  in case imgCache.LinesInCache == 0, then sleep a little bit so we don't spin on the signal
                    Thread.Sleep(2);
                }
            }
        }

        private void HeadFillThreadRun(ImageCache imgCache, PhaseMaskCollection phaseMask, PrintMode pMode, int prePrintSpitCount, int prePrintSpitCountWhite)
        {
            // Fills the heads first with a spit pattern and then once per pass from the cache,
            // waiting on transpose after each fill because transpose reads the same head data.
            PrintPassControlBlock   passBlock;
            int                     maskPhaseIndex;
            int                     maskOuterIndex;
            bool                    isInterlaced = false;

            // Counts filled passes and is passed to the interlace-only fill as its position in the
            // mask sequence.
            maskOuterIndex = 0;

            if (!threadStopFlag)
            {
                // The spit fill uses only the color map and the two spit counts. It needs no cache
                // data, so it runs while cache fill is still prefilling.
                carriage.FillHeadsForSpit(imgCache.SourceColorMap, prePrintSpitCount, prePrintSpitCountWhite);

                // Let the transpose thread know that we are ready for it to transpose an appropriate head segment
                sigHeadFillDoneStartTranspose.Set();

                // unlock signal lost by transpose thread
                sigTransposeDoneStartHeadFill.WaitOne();
            }

            // Any interlace factor above 1 marks the passes as interlaced for both fill variants.
            if (pMode.HorizontalInterlace > 1)
            {
                isInterlaced = true;
            }

            // Starts at control block 0, as every other worker does, so all threads walk the same
            // block sequence.
            passBlock = pMode.ControlBlockList[0];
            while (!threadStopFlag)
            {
                // wait for start signal from cache fill thread
                sigCacheFillDone.WaitOne();

                if (threadStopFlag)
                {
                    return;
                }

                // The fixed-mask path runs only when the print mode lists mask phase indices and
                // the phase mask holds phases. It then always fills with phase 0, and every other
                // case takes the interlace-only path.
                if ((pMode.MaskPhaseIndexList != null) && (pMode.MaskPhaseIndexList.Count > 0) && (phaseMask != null) && (phaseMask.NumberOfPhases > 0))
                {
                    #region Fixed mask phase index code
                    
                    // new print head code!
                    maskPhaseIndex = 0;
                    carriage.FillHeadsFromCache(imgCache,
                        phaseMask[maskPhaseIndex],
                        0,
                        passBlock.TopLine,
                        passBlock.BottomLine,
                        passBlock.TopLineB,
                        passBlock.BottomLineB,
                        passBlock.PrintReverseFlag,
                        isInterlaced,
                        passBlock.HorizontalInterlacePhase
                    );
                    #endregion
                }
                else
                {
                    #region Interlave only code
                    carriage.FillHeadsFromCache(imgCache,
                        phaseMask,
                        maskOuterIndex,
                        pMode.HorizontalInterlace,
                        pMode.NumberOfPasses,
                        pMode.ImageVerticalDPI,
                        passBlock.TopLine,
                        passBlock.BottomLine,
                        passBlock.TopLineB,
                        passBlock.BottomLineB,
                        passBlock.PrintReverseFlag,
                        isInterlaced,
                        passBlock.HorizontalInterlacePhase);
                    #endregion
                }

                // Cache fill and transpose are released together. Cache fill may retire lines now,
                // because the heads already hold this pass's data.
                sigHeadFillDoneStartCacheFill.Set();
                sigHeadFillDoneStartTranspose.Set();

                // let the transpose function process the last dataset.
                sigTransposeDoneStartHeadFill.WaitOne();

                // Advances the pass count and the control block only after transpose has released
                // the heads.
                maskOuterIndex++;

                passBlock = pMode.ControlBlockList[passBlock.NextControlBlockIndex];
            }
        }

        /// <summary>
        /// The first wait matches head fill's spit fill, so the first transpose always runs forward
        /// with zero offsets on spit data.
        /// </summary>
        private void TransposeThreadRun(PrintMode pMode)
        {
            // block until the head fill thread is done
            sigHeadFillDoneStartTranspose.WaitOne();

            // transpose chunk of head data
            if (!threadStopFlag)
            {
                // The spit transpose uses a fixed forward direction, while later transposes use
                // the direction of the current control block.
                carriage.MakeHeadSwaths(false, 0, 0);

                // Let the head fill thread know that it may fill the heads again
                sigTransposeDoneStartHeadFill.Set();
                // Let the mux thread know that we are ready for it to MUX the data into the carriage buffers
                sigTransposeDoneStartMux.Set();

                // Wait for mux thread to complete
                sigMuxDoneStartTranspose.WaitOne();
            }

            PrintPassControlBlock   passBlock;
            passBlock = pMode.ControlBlockList[0];

            while (!threadStopFlag)
            {
                // block until head fill thread is done
                sigHeadFillDoneStartTranspose.WaitOne();

                // After cleanup sets every handle, the flag check makes this wait return without
                // transposing.
                if (threadStopFlag)
                {
                    return;
                }

                // transpose head data
                carriage.MakeHeadSwaths(passBlock.PrintReverseFlag, 0, 0);

                // unlock the head fill thread 
                sigTransposeDoneStartHeadFill.Set();

                // let the mux thread proceed
                Thread.Sleep(50);
                // Each pass adds two fixed 50 ms sleeps around the mux handshake to the transpose
                // cycle.
                sigTransposeDoneStartMux.Set();

                // wait for mux thread to complete
                Thread.Sleep(50);
                sigMuxDoneStartTranspose.WaitOne();

                // Advances in step with the other workers, which all began at block 0.
                passBlock = pMode.ControlBlockList[passBlock.NextControlBlockIndex];
            }
        }

        private void CarriageSwathThreadRun(PrintMode pMode)
        {
            // Starts at block 0 for the first image swath, because the spit swath is built before
            // the loop with a fixed forward direction.
            int     curCtrlBlock = 0;

            // wait for the first clean transpose to complete
            sigTransposeDoneStartMux.WaitOne();

            // this will wait if there aren't any available buffers
            // to fill with swath data
            while ((carriage.CarriageSwathBuffersAvailable <= 0) && (!threadStopFlag))
            {
                Thread.Sleep(5);
            }
            // exit if we have to, then do a good mux
            if (!threadStopFlag)
            {
                carriage.MakeCarriageSwath(false);
                // The spit swath is counted like any other swath, and FirePrePrintSpitSwath later
                // subtracts it from swathsBuilt.
                Interlocked.Increment(ref swathsBuilt);
                // unblock transpose thread so it can start transposing again
                sigMuxDoneStartTranspose.Set();
            }

            while (!threadStopFlag)
            {
                // wait for the transpose thread to make more carriage segments
                // from head data
                sigTransposeDoneStartMux.WaitOne();

                // wait until we have free space to fill
                while ((carriage.CarriageSwathBuffersAvailable <= 0) && (!threadStopFlag))
                {
                    Thread.Sleep(5);
                }

                // This check covers both a stop during the buffer wait and the wake-up caused by
                // cleanup setting every handle.
                if (threadStopFlag)
                {
                    return;
                }

                // make a new swath for the speed controller to use
                carriage.MakeCarriageSwath(pMode.ControlBlockList[curCtrlBlock].PrintReverseFlag);
                Interlocked.Increment(ref swathsBuilt);

                curCtrlBlock = pMode.ControlBlockList[curCtrlBlock].NextControlBlockIndex;

                // unblock transpose thread so it can start transposing again
                sigMuxDoneStartTranspose.Set();
            }
        }

        /// <summary>
        /// Polls instead of waiting on a handle. Whenever fewer than 5 swaths are on the carriage
        /// and one is ready, it sends one, and it exits only through threadStopFlag.
        /// </summary>
        private void SendSwathThreadRun()
        {
            int curCtrlBlock = 0;

            while (!threadStopFlag)
            {
                if ((swathsOnCarriage < 5) && (carriage.CarriageSwathsReadyToSend > 0))
                {
                    carriage.SendCarriageSwath(false, "");
                    curCtrlBlock++;
                    Interlocked.Increment(ref swathsOnCarriage);
                }
                else
                {
                    // thread needs to release timeslices so main print control loop 
                    // works more reliably
                    Thread.Sleep(5);
                }
            }
        }

        /// <summary>
        /// Stops the current print.  The print thread itself finishes the print and releases its
        /// resources; this method does not wait for it.  If there is no print running this method has no effect.
        /// </summary>
        public void StopPrint()
        {
            // Has no effect unless the print thread is alive. Releasing the init handle lets a
            // thread waiting on GUI setup reach its stopFlag check, and the worker flag lets the
            // pipeline wind down during cleanup.
            if ((printControlThread != null) && printControlThread.IsAlive)
            {
                PrePrintInitFinished.Set();

                stopFlag = true;
                threadStopFlag = true;
                
            }
        }

        /// <summary>
        /// Prefills the given cache with the given amount of blank lines and fills the phase mask with
        /// fresh phase masks used for interlaced printing.  
        /// </summary>
        /// <param name="cache">the image cache</param>
        /// <param name="phaseMask">the dithered mask, can be NULL</param>
        /// <param name="padLines">lines to prefill with before mux starts</param>
        private void InitCache(ImageCache cache, PhaseMaskCollection phaseMask, int padLines, Mask printMask)
        {
            // The cache is emptied and then filled with padLines lines, which are blank per the
            // summary above, before any image data.
            cache.ClearCache();
            cache.CacheLines(padLines);
            if (phaseMask != null)
            {
                // Used for non-interlaced printing!
                if ((printMask != null) && (printMask.MaskRollValues != null) && (printMask.MaskRollValues.Count > 0))
                {
                    phaseMask.InitPhases(0);
                }
                else
                {
                    phaseMask.InitPhases(padLines);
                }
            }
        }

        /// <summary>
        /// Update the image cache's phases and prefetches/retires lines as directed by the parameters.
        /// </summary>
        /// <param name="cache">the image cache</param>
        /// <param name="phaseMask">the dithered mask, can be NULL</param>
        /// <param name="retireLines">the number of lines to retire from the cache</param>
        private void UpdateImageCache(ImageCache cache, PhaseMaskCollection phaseMask, int retireLines, Mask printMask)
        {
            // Lines are retired even when there is no phase mask, and the phase step is chosen
            // only when a mask exists.
            cache.RetireLines(retireLines);
            if (phaseMask != null)
            {
                // With roll values the phase step is the first value, which is then rotated to the
                // end of the list. For [3, 5, 7] the step is 3 and the list becomes [5, 7, 3]. The
                // rotation changes the layer's Mask object itself, so it persists after the print.
                if ((printMask != null) && (printMask.MaskRollValues != null) && (printMask.MaskRollValues.Count > 0))
                {
                    phaseMask.UpdatePhases(printMask.MaskRollValues[0]);
                    printMask.MaskRollValues.Add(printMask.MaskRollValues[0]);
                    printMask.MaskRollValues.RemoveAt(0);
                }
                else
                {
                    phaseMask.UpdatePhases(retireLines);
                }
            }
        }

        /// <summary>
        /// Loads the mask file from the install folder, widens its 1-bit pixels to the print's bits
        /// per pixel, mirrors it for backwards prints, and installs it as one phase covering every
        /// mask row.
        /// </summary>
        private void SetupMask(PhaseMaskCollection phaseMask, Mask mask, PrintMode pMode, bool isBackwards, int bpp)
        {
            VELVOVOFileImageLineSource  maskFile     = null;
            ImageLineSource         actualMask   = null;
            int                     vertDots     = 0;
            List<MaskPhase>         nullPhases   = new List<MaskPhase>();

            byte[] upscaleTable1To2 = { 0x00, 0x03 }; // 1 input bits to 2 output bits
            byte[] upscaleTable2To4 = { 0x00, 0x03, 0x09, 0x0F }; // 2 input bits to 4 output bits

            if(phaseMask != null)
            {
                phaseMask.Close(); 
            }
            else
            {
                phaseMask = new PhaseMaskCollection();
            }

            // Any exception while opening disposes the source and leaves vertDots at 0, so no
            // phases are set and the collection stays as Close left it.
            try
            {
                maskFile = new VELVOVOFileImageLineSource(IrisGlobalConfigObject.installFolderPath + mask.MaskFile, true);
                if (maskFile.Open())
                {
                    vertDots = (int)maskFile.VerticalDots;
                }
            }
            catch
            {
                if (maskFile != null)
                    maskFile.Dispose();
                maskFile = null;
            }

            if (vertDots > 0)
            {
                switch(bpp)
                {
                    case 2: // expand 1 bpp to 2 bpp
                        actualMask = new UpscaleImageLineSource1To2(maskFile, upscaleTable1To2);
                        break;
                    case 4: // expand 1 bpp to 2 then to 4 bpp
                        actualMask = new UpscaleImageLineSource2To4(
                            new UpscaleImageLineSource1To2(maskFile, upscaleTable1To2),
                            upscaleTable2To4);
                        break;
                    default: // junk data below 2 bits per pixel, just pass it along and hope for the best
                    case 3: // should never execute...?
                        actualMask = maskFile;
                        break;
                }

                // Backwards prints read the mask through a reversing wrapper, applied after any
                // upscaling.
                if (isBackwards)
                {
                    actualMask = new ReversedImageLineSource(actualMask);
                }

                // A mask 64 dots tall gives one phase spanning rows 0 to 63.
                nullPhases.Add(new MaskPhase(0, vertDots - 1));
                phaseMask.SetPhases(actualMask, nullPhases);
            }
        }

        /// <summary>
        /// Uses an orthogonality offset of 0, so X and Y aim at the same encoder destination. It
        /// still updates both previous-destination fields.
        /// </summary>
        public void CalculateMotorCount(double inchesDestination, ref long xCounts, ref long yCounts)
        {
            CalculateMotorCount(inchesDestination, ref xCounts, ref yCounts, 0);
        }

        /// <summary>
        /// Calculates the required destination for the gantry axes (per the Y axis encoder) to move to in motor
        /// steps.  This method uses middle-of-the-road estimation and adjusts from there.  It also employes an
        /// orthogonality adjustment that should keep the table square in the X/Y plane during prints.
        /// </summary>
        /// <param name="inchesDestination">absolute linear encoder destination</param>
        /// <param name="xCounts">the X axis DMC motor counts</param>
        /// <param name="yCounts">the Y axis DMC motor counts</param>
        public void CalculateMotorCount(double inchesDestination, ref long xCounts, ref long yCounts, int gantryOrthagonalityMicrons)
        {
            int xIndex, yIndex;

            // The offset is applied only to the Y axis, which is looked up in the profile's
            // EncoderPositionY column, while X uses EncoderPositionX.
            double yOffsetMicrons = (double)gantryOrthagonalityMicrons;

            // convert inches to microns
            long destinationMicrons = (long)Math.Round((inchesDestination * motion.GantryLinearEncoderStepsPerInch), 0);
            // The inches are multiplied by the encoder factor and rounded. With a factor of 1000,
            // 2.5 inches gives 2500, and an offset of 40 makes the Y target 2540.
            long yDestinationMicrons = (long)(destinationMicrons + yOffsetMicrons);

            XPreviousMicronDestination = destinationMicrons;
            YPreviousMicronDestination = yDestinationMicrons;

            // A quick estimate from the print origin is refined by FindProfileIndex, which walks
            // to the segment that brackets each destination.
            xIndex = GetProfileIndexGuess(destinationMicrons);
            yIndex = GetProfileIndexGuess(yDestinationMicrons);

            #region Find X indices!
            xIndex = FindProfileIndex(true, destinationMicrons, xIndex);
            #endregion

            #region Find Y indices!
            yIndex = FindProfileIndex(false, yDestinationMicrons, yIndex);
            #endregion

            // Clamping keeps both the index and the entry after it inside the list, so a
            // destination beyond either end is extrapolated from the end segment.
            if (xIndex < 0)
                xIndex = 0;
            else if (xIndex >= gantryProfile.Count - 1)
                xIndex = gantryProfile.Count - 2;

            if (yIndex < 0)
                yIndex = 0;
            else if (yIndex >= gantryProfile.Count - 1)
                yIndex = gantryProfile.Count - 2;

            #region Calculate the slopes, solve for actual destination...
            // calculate y = mx + b for the previously found indices, then interpolate
            // to find the actual destination

            // Y = 1/m x + b  
            // X = m Y + b


            long x0 = gantryProfile[xIndex].EncoderPositionX;
            long y0;
            long x1 = gantryProfile[(xIndex + 1)].EncoderPositionX;
            long y1;

            long x2;
            long y2 = gantryProfile[yIndex].EncoderPositionY;
            long x3;
            long y3 = gantryProfile[(yIndex + 1)].EncoderPositionY;
            
            y0 = gantryProfile[xIndex].XMotorCounts;
            y1 = gantryProfile[(xIndex + 1)].XMotorCounts;
            x2 = gantryProfile[yIndex].YMotorCounts;
            x3 = gantryProfile[(yIndex + 1)].YMotorCounts;

            // Each axis is a straight line between two profile points, solved for motor counts.
            // With encoder positions 1000 and 2000 at counts 4000 and 6000, a is 0.5 and adif is
            // -1000, so a destination of 1500 gives (1500 + 1000) / 0.5 = 5000 counts. Adjacent
            // entries must differ in motor counts.
            double a = (double)(x1 - x0) / (double)(y1 - y0);
            double adif = (double)x0 - a * y0;

            // For Y the roles of the names are swapped: x2 and x3 hold motor counts and y2 and y3
            // hold encoder positions, so d is again encoder units per motor count.
            double d = (double)(y3 - y2) / (double)(x3 - x2);
            double ddif = (double)y2 - d *x2;

            // Rounding to 8 places leaves the fraction, and the cast to long then drops it toward
            // zero, so 5000.7 becomes 5000.
            xCounts = (long)(Math.Round((destinationMicrons - adif)/a, 8));
            yCounts = (long)(Math.Round((yDestinationMicrons - ddif)/d, 8));
            #endregion
        }

        /// <summary>
        /// The destination is measured from the gantry print origin less a fixed offset, converted
        /// to encoder units, and divided by 1000. This treats the profile entries as 1000 units
        /// apart, so 5500 units past that point guesses index 5.
        /// </summary>
        private int GetProfileIndexGuess(long micronDestination)
        {
            const double gantryPrintOriginOffset = 2.688;
            double temp = micronDestination - (motion.GantryPrintOrigin - gantryPrintOriginOffset) * motion.GantryLinearEncoderStepsPerInch;
            int indexGuess = (int)(temp / 1000.0);

            return indexGuess;
        }

        /// <summary>
        /// A guess outside the list is clamped and returned without searching. Otherwise the walk
        /// moves up or down until the destination lies at or above entry i and below entry i + 1,
        /// or until the index leaves the range 0 to Count - 2. The caller clamps the result again.
        /// </summary>
        private int FindProfileIndex(bool xIndex, long micronDestination, int indexGuess)
        {
            // sanity make sure the indexGuess is within the correct boundaries
            if (indexGuess < 0)
                indexGuess = 0;
            else if (indexGuess >= gantryProfile.Count)
                indexGuess = gantryProfile.Count - 2;
            else
            {

                #region Find X indices!
                if (xIndex == true)
                {
                    while ((indexGuess >= 0) && (indexGuess < gantryProfile.Count - 1))
                    {
                        // Conditions that break the loop
                        if ((micronDestination >= gantryProfile[indexGuess].EncoderPositionX) && (micronDestination < gantryProfile[indexGuess + 1].EncoderPositionX))
                        {
                            break;
                        }
                        else if (micronDestination >= gantryProfile[indexGuess].EncoderPositionX)
                        {
                            indexGuess++;
                        }
                        else if (micronDestination < gantryProfile[indexGuess].EncoderPositionX)
                        {
                            indexGuess--; ;
                        }
                    }
                }
                #endregion
                #region Find Y indices!
                else
                {
                    while ((indexGuess >= 0) && (indexGuess < gantryProfile.Count - 1))
                    {
                        // Conditions that break the loop
                        if ((micronDestination >= gantryProfile[indexGuess].EncoderPositionY) && (micronDestination < gantryProfile[indexGuess + 1].EncoderPositionY))
                        {
                            break;
                        }
                        else if (micronDestination >= gantryProfile[indexGuess].EncoderPositionY)
                        {
                            indexGuess++;
                        }
                        else if (micronDestination < gantryProfile[indexGuess].EncoderPositionY)
                        {
                            indexGuess--; ;
                        }
                    }
                }
                #endregion
            }

            return indexGuess;
        }

        /// <summary>
        /// Computes the gantry target for one pass from the line accumulator, converts it to motor
        /// counts, and starts a combined carriage and gantry move. Each call consumes one built
        /// swath, and that includes cure passes.
        /// </summary>
        private void StartPrintPass(ref PrintPassMoveInfo passBlock, bool curepass, bool advanceGantry)
        {
            long xCounts = 0;
            long yCounts = 0;

            Interlocked.Decrement(ref swathsBuilt);

            // Only passes after the first advance the accumulator, by the current block's
            // PostPrintMediaAdvance lines. The block is stored in passBlock, so the change carries
            // over to the next call.
            if (advanceGantry)
            {
                // move to the next print position
                if (!passBlock.PrintBackwards)
                    passBlock.GantryLineAccumulator = passBlock.GantryLineAccumulator + passBlock.PrintModePassBlock.PostPrintMediaAdvance;
                else
                    passBlock.GantryLineAccumulator = passBlock.GantryLineAccumulator + passBlock.PrintModePassBlock.PostPrintMediaAdvance;
            }

            // Calculate the Y gantry position first!
            double tempGantryDestinationInches;

            // Forward prints move down from the top position, and backwards prints move up from
            // the bottom position. With an accumulator of 600 lines at 300 dpi, a scale of 1.0 and
            // a top of 4.0 inches, the target is 6.0 inches.
            if (!passBlock.PrintBackwards)
            {
                tempGantryDestinationInches = passBlock.TopGantryPosition + mediaAdvanceAdjustment * ((double)passBlock.GantryLineAccumulator / passBlock.ImageVerticalDPI);
            }
            else
            {
                tempGantryDestinationInches = passBlock.BottomGantryPosition - mediaAdvanceAdjustment * ((double)passBlock.GantryLineAccumulator / passBlock.ImageVerticalDPI);
            }

            #region Destination bound checks
            // Cure passes skip this limit. For print passes, the exception ends the layer through
            // PrintControl's ImageOutOfBoundsException handler.
            if (!curepass && (tempGantryDestinationInches > passBlock.MaxGantryPosition))
            {
                throw new ImageOutOfBoundsException(String.Format("The gantry cannot move below {0} inches during a print.", passBlock.MaxGantryPosition));
            }
            #endregion

            #region Calculate new motor counts, and gantry position...
            CalculateMotorCount(tempGantryDestinationInches, ref xCounts, ref yCounts, gantryOrthagonalityMicronAdjustment);

            // Even/odd prints shift both print triggers right by one column on horizontal
            // interlace phase 1, and use the unshifted triggers otherwise.
            if (passBlock.EvenOdd == true)
            {
                if (passBlock.PrintModePassBlock.HorizontalInterlacePhase == 1)
                {
                    carriage.SetPrintTriggerPoints(passBlock.LeftPrintTriggerPushed, passBlock.RightPrintTriggerPushed);
                }
                else
                {
                    carriage.SetPrintTriggerPoints(passBlock.LeftPrintTrigger, passBlock.RightPrintTrigger);
                }
            }

            // A reverse pass drives toward the left destination with the left gantry trigger, and
            // a forward pass drives toward the right with the right trigger.
            if (passBlock.PrintModePassBlock.PrintReverseFlag)
            {
                motion.StartPrintPass(passBlock.LeftDestination, passBlock.LeftGantryTrigger, xCounts, yCounts);
            }
            else
            {
                if (stopFlag)
                    return;

                motion.StartPrintPass(passBlock.RightDestination, passBlock.RightGantryTrigger, xCounts, yCounts);
            }

            previousGantryDestinationMicrons = Convert.ToInt64(tempGantryDestinationInches * motion.GantryLinearEncoderStepsPerInch);
            #endregion
        }

        /// <summary>
        /// Runs the same four table-limit checks as the fallback in InitMoveBlock. Here they use
        /// the layer's precomputed global start and test print size, with a narrower edge allowance
        /// of 0.2 inches instead of 0.4.
        /// </summary>
        private void DoGlobalTestBoundCheck(SinglePrintInfo currentPrint)
        {
            const double rightEdgePrintWidth = 0.2; // width of the right edge print swath in inches

            // localize this var here.  This is a small extra error check that we should probably get rid of at some point
            const double leftDestinationOffset = 6.0;
            // length of edge print.
            double carEdgeNudge = rightEdgePrintWidth;

            double leftDestinationInches = currentPrint.GlobalXStart - motion.CarriageDecelerationDistance - leftDestinationOffset;
            double rightDestinationInches = currentPrint.GlobalXStart + currentPrint.TestPrintWidth + IrisCarriage.CarriageWidthInInches +
                carEdgeNudge + motion.CarriageDecelerationDistance + 10.5; // 10.5 is edge print distance

            double topPrintEdge         = currentPrint.GlobalYStart;
            double bottomPrintEdge      = currentPrint.GlobalYStart + currentPrint.TestPrintHeight;
            double imageRightEdge       = currentPrint.GlobalXStart + currentPrint.TestPrintWidth;

            // Each failed check throws ImageOutOfBoundsException, whose message becomes the text
            // of PrintErrorEvent.
            if (leftDestinationInches < 0)
            {
                throw new ImageOutOfBoundsException("The print's left edge is off the table.");
            }
            #region Destination bound checks

            if ((rightDestinationInches > motion.CarriageMaintenancePositionInches) || (imageRightEdge > (currentPrint.MaxPrintX + currentPrint.PrintOriginX)))
            {
                throw new ImageOutOfBoundsException(String.Format("The print's right edge is off the table. {0}", imageRightEdge));
            }
            if ((topPrintEdge < 0.0) || (topPrintEdge > currentPrint.MaxBottomEdge))
            {
                throw new ImageOutOfBoundsException(String.Format("The gantry cannot move above 0 or below {0}.", currentPrint.MaxBottomEdge));
            }
            if (bottomPrintEdge > currentPrint.MaxBottomEdge)
            {
                throw new ImageOutOfBoundsException(String.Format("The print is too long to fit on the table.", new object[] { }));
            }
            #endregion
        }

        /// <summary>
        /// Fills the per-layer move description in inches, including carriage destinations, gantry
        /// and print triggers, and gantry limits. As side effects it writes the print triggers to
        /// the carriage and runs the bounds checks, which may throw.
        /// </summary>
        private PrintPassMoveInfo InitMoveBlock(SinglePrintInfo currentPrint, long hDots)
        {
            // localize this var here.  This is a small extra error check that we should probably get rid of at some point
            const double leftDestinationOffset = 6.0;

            PrintPassMoveInfo newMove = new PrintPassMoveInfo();

            PrintMode pMode = currentPrint.PrintMode;

            double carWidth = (double)carriage.GetFullCarriageHeight();
            // length of edge print.
            double carEdgeNudge = 0.4;
            double rightLeftHalf = rightLeftAdjustment / 2.0;

            int passCountEitherDirection;
            int maskInterleave, imageWidthBits, pixelsPerByte;
            double forwardEffectiveCarriageWidth, reverseEffectiveCarriageWidth;
            double imageHeightInches;

            // these variables are floating point and should equal a whole number of lines after they are
            // converted to an integer.  If they don't, that line is source from the print head at an angle!
            double dImageWidthBits;

            // handle possible interlacing pattern
            passCountEitherDirection = pMode.NumberOfPasses / 2;
            if (passCountEitherDirection < 1)
                passCountEitherDirection = 1;

            // increase resolution so we can do fixed point math and make sure the mask
            // is accessing the data correctly.
            maskInterleave = currentPrint.PrintMode.NumberOfPasses / 2;
            if (maskInterleave < 1)
                maskInterleave = 1;

            // Pixels per byte come from the bit depth, so 2 bpp gives 4. The width is then rounded
            // up to whole bytes: 1001 dots need 251 bytes, or 1004 pixels.
            pixelsPerByte = (8 / currentPrint.BitsPerPixel);
            imageWidthBits = (int)((hDots + (pixelsPerByte - 1)) / pixelsPerByte);
            dImageWidthBits = imageWidthBits * pixelsPerByte;

            forwardEffectiveCarriageWidth = carriage.GetForwardEffectiveCarriageWidthInches();
            reverseEffectiveCarriageWidth = carriage.GetReverseEffectiveCarriageWidthInches();

            imageHeightInches = (currentPrint.ImageSource.VerticalDots) / currentPrint.PrintMode.ImageVerticalDPI;

            // light weight structs can return a newed up object
            newMove.EvenOdd = currentPrint.EvenOdd;
            newMove.PrintBackwards = currentPrint.PrintBackwards;
            newMove.ImageHorizontalDPI = currentPrint.HorizontalDPI;
            newMove.ImageVerticalDPI = pMode.ImageVerticalDPI;

            // The image width in inches spans from the first to the last padded pixel, so 1004
            // pixels give 1003 pixel steps divided by the waveform's horizontal resolution.
            newMove.ImageWidth = (dImageWidthBits - 1) / currentPrint.WaveformMap.HResolution;

            newMove.InterleaveMoveCount = 0;
            newMove.GantryLineAccumulator = 0;

            newMove.LeftImageEdge = currentPrint.LeftEdge;

            newMove.MaskInterleave = maskInterleave;
            // The width of one column in inches. It is added to both print triggers to make the
            // pushed variants used on interlace phase 1.
            newMove.SingleColumnPush = 1.0 / currentPrint.WaveformMap.HResolution;

            // Prints without horizontal interlace use the 1x test-print deceleration distance, and
            // interlaced prints use the standard one. The trigger formulas are the same in both
            // branches.
            if (currentPrint.HorizontalInterlace == 1)
            {
                newMove.LeftDestination = newMove.LeftImageEdge - motion.CarriageDecelerationDistance1xTestPrint - leftDestinationOffset;
                newMove.RightDestination = newMove.LeftImageEdge + newMove.ImageWidth + IrisCarriage.CarriageWidthInInches +
                    carEdgeNudge + motion.CarriageDecelerationDistance1xTestPrint + 10.5; // 10.5 is edge print distance
                newMove.LeftGantryTrigger = newMove.LeftImageEdge;
                newMove.RightGantryTrigger = newMove.LeftImageEdge + newMove.ImageWidth + IrisCarriage.CarriageWidthInInches + carEdgeNudge + rightLeftHalf;
            }
            else
            {
                newMove.LeftDestination = newMove.LeftImageEdge - motion.CarriageDecelerationDistance - leftDestinationOffset;
                newMove.RightDestination = newMove.LeftImageEdge + newMove.ImageWidth + IrisCarriage.CarriageWidthInInches + carEdgeNudge + motion.CarriageDecelerationDistance + 10.5; // 10.5 is edge print distance
                newMove.LeftGantryTrigger = newMove.LeftImageEdge;
                newMove.RightGantryTrigger = newMove.LeftImageEdge + newMove.ImageWidth + IrisCarriage.CarriageWidthInInches + carEdgeNudge + rightLeftHalf;
            }
            newMove.LeftPrintTrigger = newMove.LeftImageEdge;
            
            // Even/odd prints place the right trigger two pixels short of the padded width, so
            // 1004 padded pixels place it at 1002 pixel widths.
            if (!currentPrint.EvenOdd)
                newMove.RightPrintTrigger = newMove.LeftImageEdge + newMove.ImageWidth + IrisCarriage.CarriageWidthInInches + carEdgeNudge + rightLeftAdjustment;
            else
            {
                // break these out for debugging purposes
                int modifiedImageWidthBits = imageWidthBits * pixelsPerByte - 2;
                double modfiedImageWidthInches = modifiedImageWidthBits / currentPrint.WaveformMap.HResolution;
                newMove.RightPrintTrigger = newMove.LeftImageEdge + modfiedImageWidthInches + IrisCarriage.CarriageWidthInInches + carEdgeNudge + rightLeftAdjustment;
            }
            newMove.LeftPrintTriggerPushed   = newMove.LeftPrintTrigger + newMove.SingleColumnPush;
            newMove.RightPrintTriggerPushed  = newMove.RightPrintTrigger + newMove.SingleColumnPush;

            // Set both print trigger points...
            carriage.SetPrintTriggerPoints(newMove.LeftPrintTrigger, newMove.RightPrintTrigger);

            #region Set movement limits if NOT print direction is Left to Right aka BIDIRECTIONAL
            // Set TopEdge extra offsets depending on head configuration
            if (!currentPrint.PrintBackwards)
            {
                // Forward prints raise the top position by the prepended blank lines converted to
                // inches. The half count is used when every used row index is 0, and TrueForAll
                // also returns true for an empty list, so an empty list selects the half count as
                // well.
                double numberOfHeadsOffset = pMode.ControlBlockList[0].PrependedBlankLineCountFull / pMode.ImageVerticalDPI;

                // determined by the pMode.Mode
                if (currentPrint.RowIndicesUsed.TrueForAll(delegate(int val) { return val == 0; }))
                {
                    numberOfHeadsOffset = pMode.ControlBlockList[0].PrependedBlankLineCountHalf / pMode.ImageVerticalDPI; // Forward bidirection
                }

                newMove.TopGantryPosition = currentPrint.TopEdge; 
                newMove.TopGantryPosition = newMove.TopGantryPosition - numberOfHeadsOffset;
                newMove.BottomGantryPosition = currentPrint.TopEdge + (imageHeightInches - 1);
            }
            #endregion
            #region Set movement limits if print direction is BACK to FRONT
            else
            {
                // Backwards prints keep the top edge as given and pull the bottom position back by
                // the carriage height less the prepended offset. StartPrintPass counts upward from
                // this bottom position.
                double numberOfHeadsOffset = pMode.ControlBlockList[0].PrependedBlankLineCountFull / pMode.ImageVerticalDPI;
                double whySoLarge = (double)(carWidth - numberOfHeadsOffset);

                newMove.TopGantryPosition = currentPrint.TopEdge;
                newMove.BottomGantryPosition = currentPrint.TopEdge + imageHeightInches - whySoLarge;
            }
            #endregion

            // extra offset to keep the table from moving too far. (two torches can print at different resolutions)
            newMove.MaxGantryPosition = currentPrint.MaxBottomEdge + Math.Ceiling((double)(passCountEitherDirection / pMode.ImageVerticalDPI));

            // The move block starts on control block 0. PrintControl advances it after each pass
            // and each cure pass.
            newMove.PrintModePassBlock = pMode.ControlBlockList[0];

            #region Limit checks performed here once the move block is filled...
            double rightImageEdge = newMove.LeftImageEdge + newMove.ImageWidth;

            // The precomputed check replaces the fallback only when the flag is set and both test
            // dimensions are positive, and it then runs only if DoBoundsCheck is set. In every
            // other case the checks below always run.
            if (currentPrint.UsePrecalculatedBounds && currentPrint.TestPrintWidth > 0.0 && currentPrint.TestPrintHeight > 0.0)
            {
                if (currentPrint.DoBoundsCheck)
                    DoGlobalTestBoundCheck(currentPrint);
            }
            else
            {
                if (newMove.LeftDestination < 0)
                {
                    throw new ImageOutOfBoundsException("The print's left edge is off the table.");
                }
                #region Destination bound checks
                if ((newMove.RightDestination > motion.CarriageMaintenancePositionInches) || (rightImageEdge > (currentPrint.MaxPrintX + currentPrint.PrintOriginX)))
                {
                    throw new ImageOutOfBoundsException(String.Format("The print's right edge is off the table. {0}", rightImageEdge));
                }
                if ((newMove.TopGantryPosition < 0.0) || (newMove.TopGantryPosition > currentPrint.MaxBottomEdge))
                {
                    throw new ImageOutOfBoundsException(String.Format("The gantry cannot move above 0 or below {0}.", currentPrint.MaxBottomEdge));
                }
                if (newMove.BottomGantryPosition > currentPrint.MaxBottomEdge)
                {
                    throw new ImageOutOfBoundsException(String.Format("The print is too long to fit on the table.", new object[] { }));
                }
                #endregion
            }
            #endregion

            return newMove;
        }

        /// <summary>
        /// Clears any signals left pending by the previous layer's cleanup, which sets every
        /// handle. Without this, the new workers could pass their first waits before any data was
        /// ready.
        /// </summary>
        private void ResetThreadSignals()
        {
            sigCacheFillDone.Reset();
            sigHeadFillDoneStartCacheFill.Reset();
            sigHeadFillDoneStartTranspose.Reset();
            sigTransposeDoneStartHeadFill.Reset();
            sigTransposeDoneStartMux.Reset();
            sigMuxDoneStartTranspose.Reset();
        }

        private void InitThreads(SinglePrintInfo currentPrint, ImageCache imgCache, PhaseMaskCollection phaseMask)
        {
            int passCountEitherDirection;
            int prependLineCount;

            // handle possible interlacing pattern
            passCountEitherDirection = currentPrint.PrintMode.NumberOfPasses / 2;
            if (passCountEitherDirection < 1)
                passCountEitherDirection = 1;

            // determined by the pMode.Mode
            if (!currentPrint.PrintBackwards)
            {
                if (currentPrint.RowIndicesUsed.TrueForAll(delegate(int val) { return val == 0; }))
                {
                    prependLineCount = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountHalf;
                }
                else
                {
                    prependLineCount = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull;
                }
            }
            else
            {
                prependLineCount = currentPrint.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull;
            }

            // The threads are only created here. Their lambdas capture this layer's cache, phase
            // mask and print mode, and StartThreads starts them later.
            cacheFillThread  = new Thread(() => CacheFillThreadRun(imgCache, phaseMask, currentPrint.PrintMode, currentPrint.Mask, (int)prependLineCount ));
            headFillThread  = new Thread(() => HeadFillThreadRun  (imgCache, phaseMask, currentPrint.PrintMode, currentPrint.PrePrintSpitCount, currentPrint.PrePrintSpitCountWhite));
            headSwathThread = new Thread(() => TransposeThreadRun (currentPrint.PrintMode));
            carriageSwathThread = new Thread(() => CarriageSwathThreadRun(currentPrint.PrintMode));
            sendSwathThread = new Thread(() => SendSwathThreadRun());

            cacheFillThread.Name = "CacheFillThread";
            headFillThread.Name = "HeadFillThread";
            headSwathThread.Name = "HeadSwathThread";
            carriageSwathThread.Name = "CarriageSwathThread";
            sendSwathThread.Name = "SendSwathThread";
        }

        /// <summary>
        /// Starts the workers in pipeline order. None of them can get ahead of another, because
        /// each waits on its predecessor's signal.
        /// </summary>
        private void StartThreads()
        {
            #region Start all the threads and wait until they are ready to run
            cacheFillThread.Start();
            headFillThread.Start();
            headSwathThread.Start();
            carriageSwathThread.Start();
            sendSwathThread.Start();
            #endregion
        }

        /// <summary>
        /// Polls every 5 ms until all workers have exited. This relies on the caller having set
        /// threadStopFlag and every handle. The references are then cleared so Dispose and the next
        /// layer start fresh.
        /// </summary>
        private void StopThreads()
        {
            while ((cacheFillThread != null && cacheFillThread.IsAlive) ||
                (carriageSwathThread != null && carriageSwathThread.IsAlive) ||
                (headSwathThread != null && headSwathThread.IsAlive) ||
                (headFillThread != null && headFillThread.IsAlive) ||
                (sendSwathThread != null && sendSwathThread.IsAlive))
            {
                Thread.Sleep(5);
            }

            cacheFillThread = null;
            carriageSwathThread = null;
            headSwathThread = null;
            headFillThread = null;
            sendSwathThread = null;
        }

        /// <summary>
        /// Used before each layer and again during cleanup, so leftover head data, swaths or FIFO
        /// contents never reach the next print.
        /// </summary>
        private void ResetCarriageBuffers()
        {
            carriage.ClearHeads();
            carriage.ClearSwathBuffers();
            this.carriage.CarriageController.ResetImageFIFO();
        }

        private void SetLampPowers(SinglePrintInfo currentPrint, PrintPassMoveInfo moveBlock)
        {
            double rightShutterOffMicrons = 10.0;
            double rightShutterOnMicrons = -7.105;
            double leftShutterOffMicrons = 11.605;
            double leftShutterOnMicrons = -6.0;

            // Set Shutter trigger points!
            double rightShutterOn = moveBlock.LeftPrintTrigger + rightShutterOnMicrons;
            double rightShutterOff = moveBlock.LeftPrintTrigger + rightShutterOffMicrons;
            double leftShutterOn = moveBlock.RightPrintTrigger + leftShutterOnMicrons;
            double leftShutterOff = moveBlock.RightPrintTrigger + leftShutterOffMicrons;

            // Shutter objects handle their own firmware register...
            if (currentPrint.BulbMode.RightBulb.LampOn)
                this.carriage.CarriageController.RightShutter.SetShutterMode(currentPrint.LampMode.RightShutterMode, rightShutterOn, leftShutterOn);

            if (currentPrint.BulbMode.LeftBulb.LampOn)
                this.carriage.CarriageController.LeftShutter.SetShutterMode(currentPrint.LampMode.LeftShutterMode, rightShutterOff, leftShutterOff);

            this.carriage.CarriageController.SetBothLampUVPower(currentPrint.LeftLampForwardPower, currentPrint.LeftLampReversePower,
                currentPrint.RightLampForwardPower, currentPrint.RightLampReversePower);
        }

        /// <summary>
        /// Fires the queued spit swath in place. The triggers are set to 0, auto head reset is
        /// disabled, and timed firing is enabled for 2.5 seconds. Both counters then drop by one,
        /// so the spit swath is not counted as a print pass.
        /// </summary>
        private void FirePrePrintSpitSwath()
        {
            // Fire the pre-spit before moving the gantry out of the way
            carriage.SetPrintTriggerPoints(0.0, 0.0);
            carriage.CarriageController.ControlRegister.AutoHeadResetEnable = false;
            carriage.CarriageController.ControlRegister.TimedFireEnable = true;
            Thread.Sleep(2500);
            Interlocked.Decrement(ref swathsBuilt);
            Interlocked.Decrement(ref swathsOnCarriage);
            carriage.CarriageController.ControlRegister.TimedFireEnable = false;
            carriage.CarriageController.ControlRegister.AutoHeadResetEnable = true;
        }

        /// <summary>
        /// Polls every 5 ms until the send thread has placed a swath on the carriage, or until the
        /// print is stopped.
        /// </summary>
        private void WaitForSwathsOnCarriage()
        {
            while ((swathsOnCarriage < 1) && !stopFlag)
            {
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Handles error messages from communications with the motion controller.  This informs the user of the problem
        /// and sets the stop flag for the calling print control thread to detect and handle gracefully.
        /// </summary>
        /// <param name="errorMessage">the error message to log</param>
        public void LogMotionError(string errorMessage)
        {
            // Sets only stopFlag. The print loop leaves on its next check, and the finally block
            // then stops the workers. The logged entry is marked for the status display.
            stopFlag = true;
            FireLogEvent("VELVOVO", errorMessage, EventLogEntryType.Error, 0, 0, true);
            if (PrintAlarmEvent != null) PrintAlarmEvent(this, null);
        }

        /// <summary>
        /// Returns the expected number of passes assuming no rounding errors, or otherwise
        /// unforseen and ugly math problems.  This is useful for checking to see if the
        /// print finished without hitting the physical limits of the table.
        /// </summary>
        /// <param name="print">the print whose passes are counted</param>
        /// <returns>the expected number of print passes at the end of the print</returns>
        private int GetExpectedPasses(SinglePrintInfo print)
        {
            // Walks the control-block chain from block 0, subtracting each block's image advance
            // until no lines remain. For 1000 image lines plus 100 prepended, with each block
            // advancing 300, the remainders are 800, 500, 200 and -100, giving 4 passes. The chain
            // must advance by a positive amount, or the count never finishes.
            int passes = 0;
            int preLines;

            if (!print.PrintBackwards)
            {
                // determined by the print.PrintMode.Mode
                if (print.RowIndicesUsed.TrueForAll(delegate(int val) { return val == 0; }))
                {
                    preLines = (int)print.PrintMode.ControlBlockList[0].PrependedBlankLineCountHalf; // forward bidirection prepend
                }
                else
                {
                    preLines = (int)print.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull; // either direction prepend
                }
            }
            else
            {
                preLines = (int)print.PrintMode.ControlBlockList[0].PrependedBlankLineCountFull; // backwards conversion prepend!
            }


            // remember to add lines of padding for forward bidirectional printing!
            long linesLeft   = (long)print.ImageSource.VerticalDots + preLines;
            PrintPassControlBlock controlBlock = print.PrintMode.ControlBlockList[0];

            while (linesLeft > 0)
            {
                linesLeft -= controlBlock.PostPrintImageAdvance;
                passes++;
                controlBlock = print.PrintMode.ControlBlockList[controlBlock.NextControlBlockIndex];

            }

            return passes;
        }

        /// <summary>
        /// Positions the carriage at a fixed speed of 30. It goes home when block 0 prints in
        /// reverse, and to the left destination otherwise, then waits for the move. PrintControl
        /// restores the print speed afterward.
        /// </summary>
        private bool MoveCarriageToPrintStart(PrintPassMoveInfo moveBlock, PrintMode pMode)
        {
            // Set carriage speed
            motion.SetCarriageMotionParams(30.0, 282, 282);

            // move to starting spot
            if (pMode.ControlBlockList[0].PrintReverseFlag)
                motion.CarriageMoveHome();
            else
                motion.CarriageMoveAbsolute(moveBlock.LeftDestination);

            // wait
            motion.WaitForPrintPassComplete();

            return true;
        }

        /// <summary>
        /// Runs on a timer thread once the heater-disable interval has elapsed, and asks the
        /// tending manager to reset the heater board.
        /// </summary>
        private void heaterEnableTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (tendingManager != null)
            {
                tendingManager.ResetHeaterBoard = true;
                FireLogEvent("VELVOVO", "PRINT:  Heater re-enable timer elapsed.", EventLogEntryType.Information, 0, 0, false);
            }
        }

        private void PrintControl(IEnumerable<SinglePrintInfo> printLayout)
        {
            // A new one-shot timer is created for every layer. The finally block stops it and
            // requests the heater reset immediately if it has not fired yet.
            System.Timers.Timer heaterEnableTimer = null;

            long carEncoderCounts, gantryEncoderCounts;
            ImageCache imgCache = null;
            ImageLineSource imageFile = null;
            PhaseMaskCollection phaseMask = null;

            #region Print variables
            PrintMode pMode;
            // A value type, so it is passed to StartPrintPass by ref to keep the line accumulator
            // between passes.
            PrintPassMoveInfo resultBlock = new PrintPassMoveInfo();

            // Speed used for the empty carriage return after each bidirectional pass. The print
            // speed is restored after each return.
            const int rewindSpeedInches = 50;

            // Marks a stop caused by an error rather than by the user, and selects PrintErrorEvent
            // when no motion error flag is set.
            bool motionThreadFlag;
            int curPass, pass;
            #endregion

            motionThreadFlag = false;
            curPass = 0;
            pass = 0;

            expectedPasses = 0;
            // The flags are cleared on the new thread. StartPrint has already joined any previous
            // print thread, which was the one that needed them set.
            stopFlag = false;
            printThreadRunning = true;
            threadStopFlag = false;
            rightLeftHasChanged = false;

            // Each entry is one layer. A break anywhere in the body first runs that layer's
            // finally cleanup and then ends the whole job.
            foreach (SinglePrintInfo singlePrint in printLayout)
            {
                FireLogEvent("VELVOVO", 
                    string.Format("PRINT:  {0}, layer-{1}, {2}x{3}dpi, {4}bpp, {5}.", 
                    singlePrint.ImagePath, 
                    curPass,
                    singlePrint.HorizontalDPI * singlePrint.HorizontalInterlace,
                    singlePrint.PrintMode.ImageVerticalDPI,
                    singlePrint.BitsPerPixel,
                    singlePrint.PrintMode.Name),
                    EventLogEntryType.Information, 0, 0, false);

                // The start log shows the layer number before this increment, and the started
                // event shows it after.
                curPass++;

                heaterEnableTimer = new System.Timers.Timer();
                heaterEnableTimer.AutoReset = false;
                heaterEnableTimer.Interval = this.PrintHeaterDisableDuration.TotalMilliseconds;
                heaterEnableTimer.Elapsed += new System.Timers.ElapsedEventHandler(heaterEnableTimer_Elapsed);

                pass = 0;

                // Both the expected and the actual pass counts are per layer, so the end check and
                // the finish message refer to the last layer run.
                expectedPasses = GetExpectedPasses(singlePrint);

                // Cleared again because the previous layer's finally block set it to stop that
                // layer's workers.
                threadStopFlag = false;

                // Map PrintMode and image pointers
                pMode = singlePrint.PrintMode;

                // Carriage print speed is the firing frequency divided by the horizontal dpi, so
                // 30000 divided by 600 gives 50.
                double printSpeed = singlePrint.WaveformMap.FireFrequency / singlePrint.HorizontalDPI;

                try
                {
                    try
                    {
                        #region Create cache and parameter monster objects
                        ResetCarriageBuffers();

                        // Enable auto head resets...
                        carriage.CarriageController.ControlRegister.AutoHeadResetEnable = true;

                        // clear out the last datasource.
                        if (imgCache != null)
                        {
                            imgCache.ClearCache();
                            imgCache.ClearDataSource();
                        }

                        // the new cache
                        imgCache = new ImageCache(8000);

                        imageFile = singlePrint.ImageSource;

                        imgCache.SetDataSource(imageFile);

                        #region Tell the GUI to fill it's picture box with dots...
                        // The reset drops any stale Set, so the wait only ends once this event's
                        // handler, StopPrint or StartPrint signals. The stopFlag check that
                        // follows turns a stop into a break.
                        PrePrintInitFinished.Reset();
                        FirePrintInitEvent(new PrintInitEventArgs(singlePrint));
                        PrePrintInitFinished.WaitOne();

                        if (stopFlag)
                        {
                            break;
                        }
                        #endregion
                        #endregion

                        #region Create carriage heads, init the interlace mask...
                        PrePrintInitFinished.Reset();
                        FirePrintHeadSetupEvent(new PrintInitEventArgs(singlePrint));
                        PrePrintInitFinished.WaitOne();

                        if (stopFlag)
                        {
                            break;
                        }

                        // Head line buffers are sized from the byte length of one image line.
                        carriage.InitHeadLines(imageFile.LineLengthBytes);

                        // Both firing modes are off during setup. Timed firing is switched on only
                        // for the spit swath.
                        carriage.CarriageController.ControlRegister.PLLFireEnable = false;
                        carriage.CarriageController.ControlRegister.TimedFireEnable = false;

                        // The counters are reset before the workers start, because the swath
                        // builder and the send thread begin incrementing them at once.
                        swathsOnCarriage = 0;
                        swathsBuilt = 0;

                        // One phase mask collection is reused across layers and closed before
                        // being reloaded. A layer without a Mask keeps it closed.
                        if (phaseMask != null)
                        {
                            phaseMask.Close();
                        }
                        else
                        {
                            phaseMask = new PhaseMaskCollection();
                        }

                        if (singlePrint.Mask != null)
                        {
                            SetupMask(phaseMask, singlePrint.Mask, singlePrint.PrintMode, singlePrint.PrintBackwards, singlePrint.BitsPerPixel);
                        }

                        // Any value set through RightLeftAdjustment is replaced here by the
                        // layer's alignment before the move block uses it.
                        rightLeftAdjustment = singlePrint.PrintAlignment.LeftRightAdjustment;

                        // The handles must be cleared before the threads are created, or a worker
                        // could consume a Set from the previous layer.
                        ResetThreadSignals();
                        InitThreads(singlePrint, imgCache, phaseMask);
                        #endregion

                        #region Start of intitial carriage movement
                        // The print speed is set before InitMoveBlock, which may throw
                        // ImageOutOfBoundsException and end the layer through the outer handler.
                        motion.SetCarriageMotionParams(printSpeed, 282, 282);
                        resultBlock = InitMoveBlock(singlePrint, imageFile.HorizontalDots);

                        SetLampPowers(singlePrint, resultBlock);
                        #endregion

                        #region Start all the threads and start the moment of truth
                        // Once started, the pipeline immediately fills, transposes, builds and
                        // sends the spit swath, while this thread goes on to position the gantry.
                        StartThreads();
                        #endregion  

                        #region Initial print checks, hardware initialization
                        if (stopFlag)
                        {
                            break;
                        }
                        #endregion

                        #region Turn off tender heaters during print start...
                        // Test prints leave the heaters on. Otherwise the heaters go off and the
                        // timer schedules their re-enable.
                        if (singlePrint.TestPrint == false)
                        {
                            // Turn off the head heaters...
                            tendingManager.HeatersOff();
                            heaterEnableTimer.Start();
                        }
                        #endregion

                        // The gantry goes first to the top position for forward prints or the
                        // bottom position for backwards prints, matching where StartPrintPass
                        // begins counting.
                        gantryEncoderCounts = 0;
                        carEncoderCounts = 0;

                        #region Start of iniated print moves
                        // move to top edge of print
                        if (!resultBlock.PrintBackwards)
                            CalculateMotorCount(resultBlock.TopGantryPosition, ref carEncoderCounts, ref gantryEncoderCounts, gantryOrthagonalityMicronAdjustment);
                        else
                            CalculateMotorCount(resultBlock.BottomGantryPosition, ref carEncoderCounts, ref gantryEncoderCounts, gantryOrthagonalityMicronAdjustment);

                        motion.GantryMoveAbsoluteMotorCounts(carEncoderCounts, gantryEncoderCounts);
                        #endregion

                        #region Last few pre-print checks before engaging print moves
                        if (stopFlag)
                        {
                            break;
                        }
                        #endregion

                        // This first wait is for the spit swath. The pass loop cannot start until
                        // that swath has been fired and removed from the counts.
                        WaitForSwathsOnCarriage();

                        #region Engaging print moves!
                        if (!stopFlag)
                        {
                            motion.WaitForGantryMotionComplete();

                            #region Pre print spit swath has moved offscreen...
                            FirePrePrintSpitSwath();
                            #endregion
                        }
                        else
                        {
                            break;
                        }
                        #endregion

                        #region Now that the spit swath is away, we can move the carriage out of the way...
                        // Restores the print triggers that FirePrePrintSpitSwath set to zero.
                        carriage.SetPrintTriggerPoints(resultBlock.LeftPrintTrigger, resultBlock.RightPrintTrigger);
                        #endregion

                        #region Wait for the swaths to be built...
                        // make sure we have some swaths to do before we kick start the first print move...
                        WaitForSwathsOnCarriage();
                        #endregion

                        #region Move the carriage to print position...
                        if (!stopFlag)
                        {
                            if (!MoveCarriageToPrintStart(resultBlock, pMode))
                                motionThreadFlag = true;
                        }
                        else
                        {
                            break;
                        }
                        #endregion

                        #region Set background motion params and cache them locally for the while loop that builds swaths...
                        // The lamp settings are sent again now that the carriage is at its print
                        // start.
                        SetLampPowers(singlePrint, resultBlock);

                        // Return to the default speed...
                        motion.SetCarriageMotionParams(printSpeed, 282, 282);
                        #endregion

                        startTime = DateTime.Now;
                        FirePrintStartedEvent(new PrintEventArgs(String.Format("PRINT:  {0}:  layer# {1}, {2:F3}x{3:F3} dpi, {4}-pass, {5}.",
                            singlePrint.ImagePath,
                            curPass,
                            singlePrint.HorizontalDPI * singlePrint.HorizontalInterlace,
                            singlePrint.PrintMode.ImageVerticalDPI,
                            singlePrint.PrintMode.NumberOfPasses,
                            singlePrint.PrintMode.Direction),
                            startTime));

                        FireLogEvent("VELVOVO", string.Format("PRINT:  Preparing to enter print loop with {0} swaths built and {1} swaths on the carriage.",
                            swathsBuilt, swathsOnCarriage), EventLogEntryType.Information, 0, 0, false);

                        while (!stopFlag)
                        {
                            #region if this is the first print pass
                            if (pass == 0)
                                FireLogEvent("VELVOVO", "PRINT:  Entered print loop.", EventLogEntryType.Information, 0, 0, false);
                            #endregion
                            #region If there are no more swaths to build...

                            // The loop ends when no built swath remains to start. This is the
                            // normal end of a layer once the pipeline stops producing swaths.
                            if (swathsBuilt <= 0)
                            {
                                break;
                            }
                            #endregion
                            #region Check swaths
                            if (swathsOnCarriage < 1)
                            {
                                FireLogEvent("VELVOVO", "WARNING: Waiting for a swath to arrive on the carriage.", EventLogEntryType.Warning, 0, 0, false);
                            }

                            this.WaitForSwathsOnCarriage();
                            #endregion

                            if (!stopFlag)
                            {
                                #region Wait for motion to be done
                                try
                                {
                                    // The current block decides whether the next pass waits for
                                    // the whole print move or only for the carriage.
                                    if (resultBlock.PrintModePassBlock.WaitForGantryMotionComplete == true)
                                        motion.WaitForPrintPassComplete();
                                    else
                                        this.motion.WaitForCarriageMotionComplete();

                                    #region Start the next print pass!
                                    // On the first pass of a layer the gantry is not advanced.
                                    // The first pass uses the starting
                                    // line accumulator and later passes add PostPrintMediaAdvance
                                    // before moving.
                                    if (pass == 0)
                                        StartPrintPass(ref resultBlock, false, false);
                                    else
                                        StartPrintPass(ref resultBlock, false, true);
                                    #endregion
                                }
                                catch (DMCCommException e) // exceptions from the motion controller
                                {
                                    stopFlag = true;
                                    motionThreadFlag = true;
                                    printMotionErrorFlag = true;
                                    lastErrorMessage = e.Message;
                                }
                                catch (DMCMotionException e) // exceptions from the motion controller
                                {
                                    stopFlag = true;
                                    motionThreadFlag = true;
                                    printMotionErrorFlag = true;
                                    lastErrorMessage = e.Message;
                                }
                                #endregion
                                #region Cleanup for next print pass and frame count updates
                                GC.Collect(2, GCCollectionMode.Optimized);

                                if (!stopFlag)
                                {
                                    try
                                    {
                                        #region Swath decrements?
                                        // we need to wait for a few droplets to call it a swath
                                        if (!resultBlock.PrintModePassBlock.PrintReverseFlag)
                                            motion.WaitForLastDropFired(resultBlock.RightDestination, resultBlock.RightGantryTrigger);
                                        else
                                            motion.WaitForLastDropFired(resultBlock.LeftDestination, resultBlock.LeftGantryTrigger);

                                        Interlocked.Decrement(ref swathsOnCarriage);
                                        #endregion

                                        #region Monitor frame counts
                                        // After each bidirectional pass the carriage is returned
                                        // at rewind speed to the opposite side, and the print
                                        // speed is then restored.
                                        if (pMode.Direction == PrintDirection.Bidirectional)
                                        {
                                            if (resultBlock.PrintModePassBlock.PrintReverseFlag)
                                                WaitForCarriageReturn(resultBlock.RightDestination, resultBlock.RightGantryTrigger, rewindSpeedInches, printSpeed);
                                            else
                                                WaitForCarriageReturn(resultBlock.LeftDestination, resultBlock.LeftGantryTrigger, rewindSpeedInches, printSpeed);
                                        }
                                        #endregion
                                    }
                                    catch (DMCCommException e) // exceptions from the motion controller
                                    {
                                        stopFlag = true;
                                        motionThreadFlag = true;
                                        printMotionErrorFlag = true;
                                        lastErrorMessage = e.Message;
                                    }
                                    catch (DMCMotionException e) // exceptions from the motion controller
                                    {
                                        stopFlag = true;
                                        motionThreadFlag = true;
                                        printMotionErrorFlag = true;
                                        lastErrorMessage = e.Message;
                                    }

                                    // Go to the next control block...
                                    resultBlock.PrintModePassBlock = pMode.ControlBlockList[resultBlock.PrintModePassBlock.NextControlBlockIndex];

                                    // let the UI know that a print pass has finished
                                    FirePrintPassFinishedEvent();

                                    pass++;

                                    // Pause slightly if DoPrintTempDelay is enabled
                                    if (DoPrintTempDelay)
                                    {
                                        Thread.Sleep(this.PrintTempDelay);
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    catch (ImageOutOfBoundsException e)
                    {
                        stopFlag = true;
                        motionThreadFlag = true;
                        lastErrorMessage = e.Message;
                    }
                    catch (DMCCommException e) // exceptions from the motion controller
                    {
                        stopFlag = true;
                        motionThreadFlag = true;
                        printMotionErrorFlag = true;
                        lastErrorMessage = e.Message;
                    }
                    catch (DMCMotionException e) // exceptions from the motion controller
                    {
                        stopFlag = true;
                        motionThreadFlag = true;
                        printMotionErrorFlag = true;
                        lastErrorMessage = e.Message;
                    }
                    catch (Exception e)
                    {
                        stopFlag = true;
                        motionThreadFlag = true;
                        lastErrorMessage = e.Message;
                    }
                }
                finally
                {
                    // Cleanup printing threads!
                    threadStopFlag = true;
                    sigCacheFillDone.Set();
                    sigHeadFillDoneStartCacheFill.Set();
                    sigHeadFillDoneStartTranspose.Set();
                    sigTransposeDoneStartHeadFill.Set();
                    sigTransposeDoneStartMux.Set();
                    sigMuxDoneStartTranspose.Set();

                    #region Set the carriage UV brightness back to zero, so we don't fry the carriage
                    // and set the trigger points somewhere "out of the way"!
                    carriage.CarriageController.SetPrintStartPositions(200, 200); // (off screen)

                    // Turn off the carriage firing circuit...
                    carriage.CarriageController.ControlRegister.AutoHeadResetEnable = false;

                    // Turn off lamps
                    carriage.CarriageController.VoltageController.PowerOff();

                    // Stop re-enabling the heaters if the print is stopped early...
                    if (heaterEnableTimer != null && heaterEnableTimer.Enabled)
                    {
                        heaterEnableTimer.Stop();
                        tendingManager.ResetHeaterBoard = true;
                    }
                    #endregion
                    #region Run cleanup passes with the lights on so UV rays can stabilize the ink
                    FireLogEvent("VELVOVO", "PRINT:  Exited print loop.", EventLogEntryType.Information, 0, 0, false);
                    // Cure passes run only after a layer that was neither stopped nor hit by a
                    // motion error. There is one fewer than the mode's pass count, with a minimum
                    // of 1, so 4 passes give 3 and 1 pass gives 1. There are none when BulbMode is
                    // null or both lamps are off.
                    if (!stopFlag && !printMotionErrorFlag)
                    {
                        int curves = pMode.NumberOfPasses - 1;
                        if (curves <= 0)
                            curves = 1;

                        // IF LIGHTS ARE OFF, SKIP CURVE PASSES!
                        if (singlePrint.BulbMode == null || (singlePrint.BulbMode.LeftBulb.LampOn == false && singlePrint.BulbMode.RightBulb.LampOn == false))
                            curves = 0;

                        FireLogEvent("VELVOVO", string.Format("PRINT:  Running {0} cure passes.", curves), EventLogEntryType.Information, 0, 0, false);

                        for (int curePass = 0; curePass < curves && !stopFlag; curePass++)
                        {
                            try
                            {
                                motion.WaitForCarriageMotionComplete();

                                // Cure passes repeat the current gantry position with no advance
                                // and no lower-limit check. They still step through the control
                                // blocks and raise pass-finished events.
                                StartPrintPass(ref resultBlock, true, false);

                                // we need to wait for a few droplets to call it a swath
                                if (!resultBlock.PrintModePassBlock.PrintReverseFlag)
                                    motion.WaitForLastDropFired(resultBlock.RightDestination, resultBlock.RightGantryTrigger);
                                else
                                    motion.WaitForLastDropFired(resultBlock.LeftDestination, resultBlock.LeftGantryTrigger);

                                if (pMode.Direction == PrintDirection.Bidirectional)
                                {
                                    if (resultBlock.PrintModePassBlock.PrintReverseFlag)
                                        WaitForCarriageReturn(resultBlock.RightDestination, resultBlock.RightGantryTrigger, rewindSpeedInches, printSpeed);
                                    else
                                        WaitForCarriageReturn(resultBlock.LeftDestination, resultBlock.LeftGantryTrigger, rewindSpeedInches, printSpeed);
                                }
                            }
                            catch (DMCCommException e) // exceptions from the motion controller
                            {
                                stopFlag = true;
                                motionThreadFlag = true;
                                printMotionErrorFlag = true;
                                lastErrorMessage = e.Message;
                            }
                            catch (DMCMotionException e) // exceptions from the motion controller
                            {
                                stopFlag = true;
                                motionThreadFlag = true;
                                printMotionErrorFlag = true;
                                lastErrorMessage = e.Message;
                            }

                            if (stopFlag)
                            {
                                break;
                            }

                            // Go to the next control block...
                            resultBlock.PrintModePassBlock = pMode.ControlBlockList[resultBlock.PrintModePassBlock.NextControlBlockIndex];

                            // let the UI know that a print pass has finished
                            FirePrintPassFinishedEvent();
                        }

                        FireLogEvent("VELVOVO", "PRINT:  Finished cure passes.", EventLogEntryType.Information, 0, 0, false);
                    }
                    #endregion
                    #region Stop all print threads
                    // Waits for the workers that cleanup already signalled, then releases the
                    // cache and mask, then clears the carriage buffers.
                    StopThreads();
                    #endregion
                    #region Release resources
                    if (imgCache != null)
                    {
                        imgCache.ClearCache();
                        imgCache.ClearDataSource();
                        imgCache.RemoveDataSource();
                    }

                    if (phaseMask != null)
                    {
                        phaseMask.Close();
                    }

                    ResetCarriageBuffers();
                    #endregion
                    #region Wait for carriage to stop and return to maintenance station
                    // Make sure the carriage stops moving forward at some point!
                    if (!printMotionErrorFlag)
                    {
                        try
                        {
                            motion.WaitForCarriageMotionComplete(); // just in case a fishy cure pass was written to the controller..

                            if (this.motion.CarriageEncoderIsOkay())
                            {
                                motion.WaitForPrintPassComplete();

                                motion.CarriageMoveHome();

                                motion.WaitForPrintPassComplete();
                            }
                            else
                            {
                                throw new DMCMotionException("The motion controller reported an encoder error when trying to home the carriage.");
                            }
                        }
                        catch (DMCCommException e) // exceptions from the motion controller
                        {
                            stopFlag = true;
                            motionThreadFlag = true;
                            printMotionErrorFlag = true;
                            lastErrorMessage = e.Message;
                        }
                        catch (Exception e)//recalculated movements or comm exceptions
                        {
                            stopFlag = true;
                            motionThreadFlag = true;
                            printMotionErrorFlag = true;
                            lastErrorMessage = e.Message;
                        }
                    }

                    // A layer that ends unstopped more than 3 passes short of GetExpectedPasses is
                    // reported as an error. With 40 expected, 36 passes fail the check and 37 pass
                    // it.
                    if (!stopFlag && pass < expectedPasses - 3)
                    {
                        stopFlag = true;
                        motionThreadFlag = true;
                        FireLogEvent("VELVOVO", String.Format("ERROR:  Print finished earlier than expected.  If the print file is located on a network share, copy it to a local drive and try again.  Expected passes:  {0} - Actual passes:  {1}", expectedPasses, pass), EventLogEntryType.Error, 0, 0, true);
                    }
                    #endregion
                }
            }

            // Print's over, time to cleanup and send the appropriate events
            printThreadRunning = false;

            #region Raise end of print events!
            {
                DateTime endTime = DateTime.Now;
                TimeSpan elapsedTime;

                // Exactly one end event is raised. Finished is raised when nothing stopped the
                // print, error when stopped by a non-motion error, fatal when a motion error
                // occurred, and stopped-by-user otherwise.
                if (!stopFlag)
                {
                    elapsedTime = endTime - startTime;

                    if (pass == 0)
                    {
                        FireLogEvent(new LogEventArgs("VELVOVO", string.Format("PRINT:  Print finished zero passes.  {0} swaths built and {1} swaths on the carriage.",
                            swathsBuilt, swathsOnCarriage), EventLogEntryType.Information, 0, 0, false));
                    }

                    FirePrintFinishedEvent(new PrintEventArgs(
                        String.Format("PRINT:  Print finished successfully:  {0} passes, {1:D2}:{2:D2} print time.",
                        pass, elapsedTime.Minutes, elapsedTime.Seconds), endTime));
                }
                else if ((motionThreadFlag == true) && (printMotionErrorFlag == false))
                {
                    FirePrintErrorEvent(new PrintEventArgs(String.Format("ERROR:  Print stopped due to error : {0}.", lastErrorMessage), endTime));
                }
                else if (printMotionErrorFlag == true)
                {
                    FireFatalPrintErrorEvent(new PrintEventArgs(String.Format("ERROR:  Print stopped due to error : {0}.", lastErrorMessage), endTime));
                }
                else // just in case...?
                {
                    FirePrintStoppedEvent(new PrintEventArgs("PRINT:  Print stopped by user.", endTime));
                }
            }
            #endregion
        }

        // printSpeed should be the NEW printing speed - not the speed you are going through
        private void WaitForCarriageReturn(double carriageDest, double carriageReturnedTrigger, double rewindSpeed, double printSpeed)
        {
            // Lets the current pass finish, runs the return move at rewind speed, then sets
            // printSpeed back so the next pass prints at the right speed.
            motion.WaitForCarriageMotionComplete();

            // change print speed
            motion.SetCarriageMotionParams(rewindSpeed, 282, 282);

            // jump to new position
            motion.CarriageMoveAbsolute(carriageDest);
            motion.WaitForCarriageMotionComplete();

            // return to normal printing speed
            motion.SetCarriageMotionParams(printSpeed, 282, 282);
        }

        #region Public properties
        /// <summary>
        /// True while the print control thread is inside PrintControl, and false before any print
        /// and after the end events.
        /// </summary>
        public bool Printing
        {
            get
            {
                return printThreadRunning;
            }
        }

        /// <summary>
        /// The value takes effect when a move block is built. PrintControl overwrites it from each
        /// layer's alignment before building that layer's block.
        /// </summary>
        public double RightLeftAdjustment
        {
            get
            {
                return rightLeftAdjustment;
            }
            set
            {
                rightLeftAdjustment = value;
                rightLeftHasChanged = true;
            }
        }
        /// <summary>
        /// Read on every StartPrintPass, so a change during a print affects the next gantry move.
        /// </summary>
        public double MediaAdvanceAdjustment
        {
            get
            {
                return mediaAdvanceAdjustment;
            }
            set
            {
                mediaAdvanceAdjustment = value;
            }
        }

        /// <summary>
        /// Read on every gantry motor-count conversion made by PrintControl and StartPrintPass, so
        /// a change applies from the next move.
        /// </summary>
        public int GantryOrthagonalityMicronAdjustment
        {
            get
            {
                return gantryOrthagonalityMicronAdjustment;
            }
            set
            {
                gantryOrthagonalityMicronAdjustment = value;
            }
        }

        public bool WhiteInkEnabled
        {
            get
            {
                return useWhiteMask;
            }
            set
            {
                useWhiteMask = value;
            }
        }
        #endregion

        #region Declared in the scope of PrintControl thread delegate
        /// <summary>
        /// Holds one layer's move geometry in inches, together with the running line accumulator
        /// and the current control block. PrintControl keeps one copy and passes it by ref to
        /// StartPrintPass.
        /// </summary>
        internal struct PrintPassMoveInfo
        {
            public double LeftImageEdge;
            /// <summary>
            /// Forward prints count downward from TopGantryPosition, and backwards prints count
            /// upward from BottomGantryPosition.
            /// </summary>
            public double TopGantryPosition;
            public double BottomGantryPosition;
            /// <summary>
            /// Print passes whose gantry target exceeds this value throw ImageOutOfBoundsException.
            /// </summary>
            public double MaxGantryPosition;
            public double ImageWidth;
            public double ImageHorizontalDPI;
            public double ImageVerticalDPI;
          
            /// <summary>
            /// Carriage positions that start and end firing. They also anchor the shutter switching
            /// points in SetLampPowers.
            /// </summary>
            public double LeftPrintTrigger;
            public double RightPrintTrigger;
            /// <summary>
            /// The carriage motion endpoints for reverse and forward passes. WaitForLastDropFired
            /// and the carriage returns use them too.
            /// </summary>
            public double LeftDestination;
            public double RightDestination;
            /// <summary>
            /// The trigger positions passed with each pass start and each last-drop wait, chosen by
            /// the pass direction.
            /// </summary>
            public double LeftGantryTrigger;
            public double RightGantryTrigger;
            /// <summary>
            /// One column width in inches, added to both print triggers to make the pushed pair
            /// used on interlace phase 1 of even/odd prints.
            /// </summary>
            public double SingleColumnPush;
            public double LeftPrintTriggerPushed;
            public double RightPrintTriggerPushed;

            public int MaskInterleave;
            public int InterleaveMoveCount;
            /// <summary>
            /// Total image lines advanced so far in this layer. Divided by the vertical dpi it
            /// gives the gantry offset from the start position.
            /// </summary>
            public long GantryLineAccumulator;

            public bool EvenOdd;
            public bool MoveEvenColumn;
            public bool PrintBackwards;
            /// <summary>
            /// The control block of the pass about to run. It starts at block 0 and follows
            /// NextControlBlockIndex after each pass.
            /// </summary>
            public PrintPassControlBlock PrintModePassBlock;
        }
        #endregion
    }
}
