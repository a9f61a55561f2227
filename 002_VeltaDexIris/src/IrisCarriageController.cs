using System;
using System.Threading;
using VeltaDex.Global;
using VeltaDex.USB;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Wrapper class for the Bottom Board USB interface. Also sends FPGA commands
    /// to the Top Board.
    /// </summary>
    public class IrisCarriageController : UsbFpgaCore
    {
        /// <summary>
        /// Used to load and control the left lamp or gantry-2
        /// (reference your bottom panel to know which lamp
        /// this actually controls).
        /// </summary>
        public readonly LampControl LeftShutter;

        /// <summary>
        /// Used to load and control the right lamp or gantry-1
        /// (reference your bottom panel to know which lamp
        /// this actually controls).
        /// </summary>
        public readonly LampControl RightShutter;

        // USB and FPGA Variables
        protected uint vendorID;
        protected uint productID;
        protected string directory;
        protected string fileName;
        protected IrisFpgaControlRegister controlRegister;
        protected byte controlRegisterAdress;
        protected T660VoltageController voltageController;
        protected readonly object beepSyncLock = new object();

        // FPGA Register Addresses
        /// <summary>
        /// The encoder count all stepper motor positions are coordinatized
        /// around. Unlike encoderStepsPerInch, this value can be changed.
        /// It is not the encoder resolution. Default value is 25400.
        /// </summary>
        protected int encoderStepsPerInch = 25400;
        protected byte reg32OutputAddress = 4;
        protected byte carriagePositionRegAddress = 128;
        protected byte triggerZeroRegAddress = 129;
        protected byte triggerOneRegAddress = 130;
        protected byte triggerTwoRegAddress = 131;
        protected byte triggerThreeRegAddress = 132;
        protected byte swathBlocksAvailableRegAddress = 12;

        // Right Lamp Controls
        protected byte rightLampControlRegAddress = 16;
        protected byte rightShutterHighPositionLimitAddress = 144;  // Column counts
        protected byte rightShutterLowPositionLimitAddress = 145;   // Column counts
        protected byte rightLampForwardPWMAddress = 146;            // 8 MSBs := high-time, 8 LSBs := off-time
        protected byte rightLampReversePWMAddress = 147;            // 8 MSBs := high-time, 8 LSBs := off-time

        // Left Lamp Controls
        protected byte leftLampControlRegAddress = 20;
        protected byte leftShutterHighPositionLimitAddress = 152;   // Column counts
        protected byte leftShutterLowPositionLimitAddress = 153;    // Column counts
        protected byte leftLampForwardPWMAddress = 154;             // 8 MSBs := high-time, 8 LSBs := off-time
        protected byte leftLampReversePWMAddress = 155;             // 8 MSBs := high-time, 8 LSBs := off-time
        
        /// <summary>
        /// Initializes the Iris CC core object. Loads the core objects
        /// FPGA image and prepares the core object for use. Throws an
        /// exception if there are errors talking to the CC.
        /// </summary>
        public IrisCarriageController()
        {
            Init();   // Initialize variables

            // The register addresses are set in field initialisers, which run before this body,
            // and Init may change them. Each lamp takes its addresses only here, so changes made
            // later do not reach it.
            LeftShutter = new LampControl(leftLampControlRegAddress, leftShutterHighPositionLimitAddress, leftShutterLowPositionLimitAddress);
            RightShutter = new LampControl(rightLampControlRegAddress, rightShutterHighPositionLimitAddress, rightShutterLowPositionLimitAddress);
            // The parent is set right after construction because SetShutterMode and
            // SendShutterSettings dereference it.
            LeftShutter.parent = this;
            RightShutter.parent = this;
            // The voltage controller is created last, after Init has opened USB, and it shares
            // this object's connection.
            voltageController = new T660VoltageController(this);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing"> </param>
        protected override void Dispose(bool disposing)
        {
            byte setFanControlRegAddress = 235;

            // The heads are powered down before the fans are stopped and before the base class
            // releases the USB connection that both steps need.
            if (voltageController != null)
                voltageController.PowerOff();

            // Register 235 is the same register that BeepAsync toggles.
            SendControlCode(ref statCode, setFanControlRegAddress, 0);   // Turn off fans on exit
            base.Dispose(disposing);
        }
        

        /// <summary>
        /// Gets an interface object for loading the FPGA control register.
        /// Precedency control: Reset > TimedFire > PLL
        /// </summary>
        public IrisFpgaControlRegister ControlRegister
        {
            get
            {
                return controlRegister;
            }
        }

        /// <summary>
        /// Gets the object controlling the head voltages and temperatures.
        /// </summary>
        public T660VoltageController VoltageController
        {
            get
            {
                return voltageController;
            }
        }

        #region Miscellaneous Private Methods
        /// <summary>
        /// Initializes USB Variables and FPGA data. Customizable for each machine type.
        /// </summary>
        protected virtual void Init()
        {
            vendorID = 0xFAB;        // USB Vendor ID  (4011   = 0xfab)
            productID = 0x321D;      // USB Product ID (12829  = 0x321d)
            // The image path is built from the executable folder, so the fpga folder must sit
            // beside the executable.
            directory = IrisGlobalConfigObject.executableFolderPath + "fpga\\";
            fileName = "tc1000_cc0_6-7-2010.bin";   // Filename for DiMatrix Printer

            // USB must be opened before the image can be loaded, and the control register wrapper
            // can only be built once the device is open.
            if (Init(vendorID, productID) == false)
                throw new ApplicationException("Error communicating with carriage controller.");
            LoadFPGAImage(directory + fileName);

            // The address field is never assigned in this class, so it holds the byte default of
            // zero unless a subclass sets it in an overridden Init.
            controlRegister = new IrisFpgaControlRegister(this, controlRegisterAdress);

            // Initial Control register setting motor off, flipper up, and music off, lamp motor off.
            LEDEnable(false, false, false);
            // Both fire modes are cleared after the image loads so the head does not fire from a
            // stale trigger setup.
            controlRegister.PLLFireEnable = false;
            controlRegister.TimedFireEnable = false;
           
            // The size is kept in a field because LoadDefaultFPGA applies it again after a reload.
            endpointTransferSize = 64 * 1024;   // Set endpoint transfer sizes

            SetEndpointXferSize(2, endpointTransferSize);
            SetEndpointXferSize(6, endpointTransferSize);
            SetEndpointXferSize(0x88, endpointTransferSize);

            // Only endpoint 2 gets a timeout here. 10 seconds is passed as 10000 milliseconds.
            SetEndpointTimeOut(2, (uint)Math.Round(TimeSpan.FromSeconds(10).TotalMilliseconds));
            
            // Zero percent is not lifted to the 25% floor in SetSingleUVPower, so this writes zero
            // on-counts to both standby PWM registers.
            SetStandbyUVPower(0, 0);   // set all lamps to delay mode for standby (25% lamp power due to nominal high bias)
        }


        /// <summary>
        /// When transitioning out from MeasureVariableLampDelay (debug) mode this function will load the
        /// default FPGA code again.
        /// </summary>
        public void LoadDefaultFPGA()
        {
            LoadFPGAImage(directory + fileName);
            controlRegister.PLLFireEnable = false;
            controlRegister.TimedFireEnable = false;

            SetEndpointXferSize(0x02, endpointTransferSize);      // set logic fpga endpoint sizes (rebooting
            SetEndpointXferSize(0x06, endpointTransferSize);      // both fpgas for some reason reverts
            SetEndpointXferSize(0x88, endpointTransferSize);      // this to hs when doing it the second time
        }


        /// <summary>
        /// Enables updated LED drivers on T600 C-Board (not on C2 Board)
        /// 
        /// Updated Codegen motherboard allows access to LED drivers
        /// via USB control.
        /// </summary>
        public void LEDEnable(bool redEnable, bool yellowEnable, bool greenEnable)
        {
            byte setRedLEDControlRegAddress     = 232;
            byte setYellowLEDControlRegAddress  = 233;
            byte setBlueLEDControlRegAddress    = 234;

            // Each colour is always written, either 1 or 0, so the call sets all three lights at
            // once rather than changing only the ones passed as true.
            if(redEnable)
                SendControlCode(ref statCode, setRedLEDControlRegAddress, 1);
            else
                SendControlCode(ref statCode, setRedLEDControlRegAddress, 0);
            if(yellowEnable)
                SendControlCode(ref statCode, setYellowLEDControlRegAddress, 1);
            else
                SendControlCode(ref statCode, setYellowLEDControlRegAddress, 0);
            // The green argument drives register 234.
            if(greenEnable)
                SendControlCode(ref statCode, setBlueLEDControlRegAddress, 1);
            else
                SendControlCode(ref statCode, setBlueLEDControlRegAddress, 0);

        }


        /// <summary>
        /// Enables the fans on the I3400.
        /// </summary>
        /// <param name="enableFanOne"> </param>
        /// <param name="enableFanTwo"> </param>
        public void FanControl(bool enableFanOne, bool enableFanTwo)
        {
            byte setFanOneControlRegAddress = 230;
            byte setFanTwoControlRegAddress = 231;

            // Both fans are written on every call. There is no way to change one fan and leave the
            // other as it is.
            if (enableFanOne)
                SendControlCode(ref statCode, setFanOneControlRegAddress, 1);
            else
                SendControlCode(ref statCode, setFanOneControlRegAddress, 0);
            if (enableFanTwo)
                SendControlCode(ref statCode, setFanTwoControlRegAddress, 1);
            else
                SendControlCode(ref statCode, setFanTwoControlRegAddress, 0);
        }


        /// <summary>
        /// Enables the valves on the back of the I3400.
        /// </summary>
        /// <param name="valveNumber"> valid values: 0-5 </param>
        /// <param name="enable"> </param>
        public void ValveEnable(int valveNumber, bool enable)
        {
            byte controlRegAddress = 0;
            byte controlValue = 0;

            // Valves 0 to 5 map to registers 224 to 229, one register per valve, and the value
            // written is 1 or 0.
            if (valveNumber >= 0 && valveNumber <= 5)
            {
                switch (valveNumber)
                {
                    case 0:
                        controlRegAddress = 224;
                        break;
                    case 1:
                        controlRegAddress = 225;
                        break;
                    case 2:
                        controlRegAddress = 226;
                        break;
                    case 3:
                        controlRegAddress = 227;
                        break;
                    case 4:
                        controlRegAddress = 228;
                        break;
                    case 5:
                        controlRegAddress = 229;
                        break;
                }
                if (enable)
                    controlValue = 1;

                SendControlCode(ref statCode, controlRegAddress, controlValue);
            }
            else
                throw new ArgumentOutOfRangeException("Valve number must be between 0 and 5.");
        }


        /// <summary>
        /// Enables audio ticks for X-axis (used for button press feedback)
        /// Beep is asynchronous. Method returns immediately and a second thread
        /// is initiated to create the beep.
        /// </summary>
        /// <param name="durationInSeconds"> The duration of the beep. </param>
        public void BeepEnable(double durationInSeconds)
        {
            // The duration is boxed into the work item state. BeepAsync unboxes it as a double, so
            // only a double may be passed.
            ThreadPool.QueueUserWorkItem(new WaitCallback(BeepAsync), durationInSeconds);

            // Sleep(0) gives up the rest of the time slice so the pool thread can start sooner.
            // The method still does not wait for the beep.
            Thread.Sleep(0);
        }


        private void BeepAsync(object durationInSeconds)  // Should only be run from ThreadPool
        {
            byte controlRegAddress = 235;
            // For example, 0.25 s becomes 250 ms. Convert.ToInt32 rounds half values to even.
            int milliseconds = Convert.ToInt32((double)durationInSeconds * 1000);

            // TryEnter does not block. A beep requested while another is sounding is dropped
            // rather than queued.
            if (Monitor.TryEnter(beepSyncLock))
            {
                SendControlCode(ref statCode, controlRegAddress, 1);
                Thread.Sleep(milliseconds);
                SendControlCode(ref statCode, controlRegAddress, 0);

                // Exit is not inside a finally block, so an exception from SendControlCode leaves
                // the lock held, and every later beep is then dropped.
                Monitor.Exit(beepSyncLock);
            }
        }


        /// <summary>
        /// Sets the percent forward lamp power (25%-100%).
        /// </summary>
        /// <param name="percent"> lamp power (25%-100%) </param>
        /// <param name="lampRegisterAddress"> which lamp to set </param>
        protected void SetSingleUVPower(int percent, byte lampRegisterAddress)
        {
            int fixedFrequency = 24000;     // 20000 cnts = 50 khz
            int onCounts;
            int offCounts = 0;

            // Any non-zero input is mapped onto 25-100%, while 0 stays 0. For example, 40 becomes
            // 25 + 30 = 55, and 100 becomes 100.
            if (percent > 0) percent = (int)(25 + (int)((double)percent * 0.75));  // bottom 25%, invert waveform if greater 0%

            // Inputs above 100 map past 100 and are clamped here. Negative inputs skip the mapping
            // and are clamped to 0.
            if (percent > 100) percent = 100;   // no lamp power greater than 100%
            if (percent < 0) percent = 0;       // no lamp power less than 0%

            // For example, 55% gives 55 * 24000 / 100 = 13200 on-counts. Multiplying before
            // dividing keeps the integer result exact to the count.
            onCounts = percent * fixedFrequency;
            onCounts /= 100;

            // The period goes in the upper 16 bits and the on-count in the lower 16 bits, so 55%
            // packs as (24000 << 16) + 13200. Both fields must stay below 65536.
            offCounts = (fixedFrequency << 16) + onCounts;

            // The value is staged in the shared 32-bit output register, and then the target
            // address is written to latch it. The lock stops another thread from overwriting the
            // staged value between the two writes.
            lock (usbCoreLock)
            {
                //set the PWM parameters up in the FPGA register
                LoadFpgaRegister32(reg32OutputAddress, offCounts);
                LoadFpgaRegister(lampRegisterAddress, 0);
            }
        }


        /// <summary>
        /// Sets both lamp intensities to their given standby percents.
        /// </summary>
        /// <param name="leftStandbyPercent"> standby power of the left lamp </param>
        /// <param name="rightStandbyPercent"> standby power of the right lamp </param>
        public void SetStandbyUVPower(int leftStandbyPercent, int rightStandbyPercent)
        {
            // These standby registers are separate from the forward and reverse PWM registers that
            // SetBothLampUVPower writes.
            byte leftLampRegisterAddress = 156;
            byte rightLampRegisterAddress = 148;

            SetSingleUVPower(leftStandbyPercent, leftLampRegisterAddress);
            SetSingleUVPower(rightStandbyPercent, rightLampRegisterAddress);
        }


        /// <summary>
        /// Sets both lamps to specific values (mostly used for calibration purposes).
        /// </summary>
        public void SetBothLampUVPower(int leftForwardPercent, int leftReversePercent, int rightForwardPercent, int rightReversePercent)
        {
            SetSingleUVPower(leftForwardPercent, leftLampForwardPWMAddress);
            SetSingleUVPower(leftReversePercent, leftLampReversePWMAddress);
            SetSingleUVPower(rightForwardPercent, rightLampForwardPWMAddress);
            SetSingleUVPower(rightReversePercent, rightLampReversePWMAddress);
        }


        /// <summary>
        /// Programs the POE so the lamp shutters functions as required.
        /// (Limit Switches configured, So: 0,0,0,0,HighPositionLimit,LowPositionLimit)
        /// Unused bits should be set to zero.
        /// </summary>
        public void SetShutterModes(ShutterMode leftShutterMode, ShutterMode rightShutterMode,
                                    double leftRangeInches, double rightRangeInches)
        {
            //Set the Bit that will retain lamp bias while in standby.
            if ((byte)leftShutterMode > 1)
                leftShutterMode = leftShutterMode | ShutterMode.LampStandbyEnable;

            if ((byte)rightShutterMode > 1)
                rightShutterMode = rightShutterMode | ShutterMode.LampStandbyEnable;

            // Each lamp receives both the left and the right range. The ranges bound a window of
            // carriage positions, not one lamp each.
            LeftShutter.SetShutterMode(leftShutterMode, leftRangeInches, rightRangeInches);
            RightShutter.SetShutterMode(rightShutterMode, leftRangeInches, rightRangeInches);
        }

        /// <summary>
        /// Toggles the imaging FIFO for the lamps in the I3 Printer.
        /// </summary>
        public void ResetImageFIFO()
        {
            // The pulse is held under the core lock so that no other register write falls between
            // setting and clearing the reset bit.
            lock (usbCoreLock)
            {
                controlRegister.ImageReset = true;
                // The reset stays asserted for at least 1 ms before it is cleared.
                Thread.Sleep(1);
                controlRegister.ImageReset = false;
            }
        }
        #endregion Miscellaneous Private Methods

        /// <summary>
        /// Sets the encoder positions to fire the head.
        /// </summary>
        /// <param name="forwardEncoderCounts"> encoder position for the first pass fire </param>
        /// <param name="reverseEncoderCounts"> encoder position for the third pass fire </param>
        public void SetPrintStartPositions(int forwardEncoderCounts, int reverseEncoderCounts)
        {
            // Each trigger needs its own stage and latch pair. The lock keeps the two pairs from
            // interleaving with other threads' 32-bit writes.
            lock (usbCoreLock)
            {
                LoadFpgaRegister32(reg32OutputAddress, forwardEncoderCounts);
                LoadFpgaRegister(triggerZeroRegAddress, 0);

                LoadFpgaRegister32(reg32OutputAddress, reverseEncoderCounts);
                LoadFpgaRegister(triggerOneRegAddress, 0);
            }
        }

        /// <summary>
        /// Sets the initial encoder position the Codegen believes it is in.
        /// </summary>
        /// <param name="encoderCounts"> </param>
        public void SetCarriagePositionCounts(int encoderCounts)
        {
            lock (usbCoreLock)
            {
                // This overwrites the FPGA's current position count, so it should be done while
                // the carriage is at a known reference.
                LoadFpgaRegister32(reg32OutputAddress, encoderCounts);
                LoadFpgaRegister(carriagePositionRegAddress, 0);
            }
        }


        /// <summary>
        /// Gets the count encoder reading from the board. Could be used for
        /// startup sanity check. Blocked by Mutex.
        /// </summary>
        public int GetCarriagePositionCounts()
        {
            int counts;
            byte regAddress = 8;

            lock (usbCoreLock)
            {
                // These four writes to register 8 must happen in this order before the 32-bit
                // read, and the lock keeps other register traffic out of the sequence.
                LoadFpgaRegister(regAddress, 4);
                LoadFpgaRegister(regAddress, 1);
                LoadFpgaRegister(regAddress, 8 | 1);
                LoadFpgaRegister(regAddress, 2);

                counts = ReadFpgaRegister32(8);
            }
            return counts;
        }


        /// <summary>
        /// Inner-class object wrapping the IrisFpgaControlRegister
        /// FPGA register for easy access and sanity checking.
        /// </summary>
        public class IrisFpgaControlRegister : FpgaRegister8
        {
            /// <summary>
            /// This lock belongs to the wrapper alone and is a different object from the core's
            /// usbCoreLock. It only keeps the wrapper's own properties from interleaving.
            /// </summary>
            private object usbCoreLock = new object();

            public IrisFpgaControlRegister(UsbFpgaCore controller, byte address)
                : base(address, controller)
            {
            }

            /// <summary>
            /// Gets or sets the head reset bit on the FPGA.
            /// (0 = reset, 1 = normal).
            /// </summary>
            public bool HeadReset
            {
                get
                {
                    bool headReset;
                    lock (usbCoreLock)
                        headReset = this[FpgaRegisters.HeadReset];
                    return headReset;
                }
                set
                {
                    lock (usbCoreLock)
                    {
                        // The bit is changed in the cached byte, and then Set sends the whole
                        // byte. Every property shares that byte, so each write also resends the
                        // other bits.
                        this[FpgaRegisters.HeadReset] = value;
                        Set();
                    }
                }
            }

            /// <summary>
            /// Gets or sets the imaging FIFO reset bit on the FPGA.
            /// (0 = reset, 1 = normal).
            /// </summary>
            public bool ImageReset
            {
                get
                {
                    bool imageReset;
                    lock (usbCoreLock)
                        imageReset = this[FpgaRegisters.ImageFifoReset];
                    return imageReset;
                }
                set
                {
                    lock (usbCoreLock)
                    {
                        this[FpgaRegisters.ImageFifoReset] = value;
                        Set();
                    }
                }
            }

            /// <summary>
            /// Enables or disables PWM mode, which overrides swathplanner and triggers.
            /// </summary>
            public bool TimedFireEnable
            {
                // This reads the cached bit and does not read it back from the FPGA.
                get
                {
                    bool result;
                    lock (usbCoreLock)
                        result = this[FpgaRegisters.TimedFireEnabled];
                    return result;
                }
                set
                {
                    lock (usbCoreLock)
                    {
                        this[FpgaRegisters.TimedFireEnabled] = value;
                        Set();
                    }
                }
            }

            public bool PLLFireEnable
            {
                get
                {
                    bool result;
                    lock (usbCoreLock)
                        result = this[FpgaRegisters.PLLEnabled];
                    return result;
                }
                set
                {
                    lock (usbCoreLock)
                    {
                        this[FpgaRegisters.PLLEnabled] = value;
                        Set();
                    }
                }
            }

            /// <summary>
            /// Gets or sets the head controller reset bit on the FPGA.
            /// (0 = reset, 1 = normal).
            /// </summary>
            public bool HeadControllerReset
            {
                get
                {
                    bool headReset;
                    lock (usbCoreLock)
                        headReset = this[FpgaRegisters.HeadControllerReset];
                    return headReset;
                }
                set
                {
                    lock (usbCoreLock)
                    {
                        this[FpgaRegisters.HeadControllerReset] = value;
                        Set();
                    }
                }
            }

            /// <summary>
            /// Enables or disables automatic head controller resets.
            /// </summary>
            public bool AutoHeadResetEnable
            {
                get
                {
                    bool result;
                    lock (usbCoreLock)
                        result = this[FpgaRegisters.HeadAutoResetEnable];
                    return result;
                }
                set
                {
                    lock (usbCoreLock)
                    {
                        this[FpgaRegisters.HeadAutoResetEnable] = value;
                        Set();
                    }
                }
            }
        }

        /// <summary>
        /// Inner-class object wrapping UV lamp control functions
        /// for. Developer can easily control all shutter features
        /// of a given lamp.
        /// </summary>
        public class LampControl
        {
            /// <summary>
            /// The cached mode is reused by SetShutterRange, so a range change keeps the last mode
            /// that was sent.
            /// </summary>
            private ShutterMode shutterMode = ShutterMode.AllDisabled;   // all shutters off at start
            private uint leftRangeEnable;
            private uint rightRangeEnable;
            private byte controlRegisterAddress;
            private byte highLimitRegisterAddress;
            private byte lowLimitRegisterAddress;
            private byte lampModeControlRegister;
            internal IrisCarriageController parent;

            internal LampControl(byte controlRegAddress, byte highLimitRegAddress, byte lowLimitRegAddress)
            {
                this.controlRegisterAddress = controlRegAddress;
                this.highLimitRegisterAddress = highLimitRegAddress;
                this.lowLimitRegisterAddress = lowLimitRegAddress;
            }

            /// <summary>
            /// Sets the I3600 Lamp Shutter Mode. Columns range configuration
            /// unimplemented.
            /// </summary>
            public void SetShutterMode(ShutterMode mode, uint leftRangeCounts, uint rightRangeCounts)
            {
                //Set the Bit that will retain lamp bias while in standby.
                if ((byte)mode > 1)
                    mode = mode | ShutterMode.FanOn |ShutterMode.LampStandbyEnable;
                // The fields are assigned before the range check, so a rejected call still leaves
                // its values cached for later calls to SetShutterRange.
                shutterMode = mode;
                leftRangeEnable = leftRangeCounts;
                rightRangeEnable = rightRangeCounts;

                // Equal left and right counts are accepted. Only left greater than right is
                // rejected.
                if (leftRangeCounts > rightRangeCounts)
                    throw new ArgumentOutOfRangeException("Left lamp range must be lower than right lamp range.");

                SendShutterSettings();
            }

            /// <summary>
            /// Sets the Iris Lamp Shutter Mode. Columns range configuration
            /// unimplemented.
            /// </summary>
            public void SetShutterMode(ShutterMode mode, double leftRangeInches, double rightRangeInches)
            {
                // Inches are scaled by the adjustable steps-per-inch value and then truncated, so
                // 2.5 in at 25400 gives 63500 counts.
                SetShutterMode(mode, (uint)(leftRangeInches * parent.encoderStepsPerInch), (uint)(rightRangeInches * parent.encoderStepsPerInch));
            }

            /// <summary>
            /// Sets the Iris Lamp Shutter Positions.
            /// </summary>
            public void SetShutterRange(double leftRangeInches, double rightRangeInches)
            {
                SetShutterMode(shutterMode, (uint)(leftRangeInches * parent.encoderStepsPerInch), (uint)(rightRangeInches * parent.encoderStepsPerInch));
            }
            
            /// <summary>
            /// Internal Use Only. Sends lamp/shutter settings to the I3lite FPGA.
            /// </summary>
            private void SendShutterSettings()
            {
                // The mode is sent as one byte, so only its low 8 bits reach the lamp control
                // register.
                lampModeControlRegister = (byte)shutterMode;

    	        // The left range goes to the low limit and the right range goes to the high limit,
    	        // each staged and then latched. The mode byte is written last, after both limits
    	        // are in place. These writes do not take usbCoreLock.
    	        parent.LoadFpgaRegister32(parent.reg32OutputAddress, (int)leftRangeEnable);
    	        parent.LoadFpgaRegister(lowLimitRegisterAddress, 0);
    	        parent.LoadFpgaRegister32(parent.reg32OutputAddress, (int)rightRangeEnable);
    	        parent.LoadFpgaRegister(highLimitRegisterAddress, 0);
    	        parent.LoadFpgaRegister(controlRegisterAddress, lampModeControlRegister);
            }


            /// <summary>
            /// Get a ShutterStatus enum containing all status flag for the UV lamp.
            /// </summary>
            public ShutterStatus GetShutterStatus()
            {
                ShutterStatus bits;
                byte registerData;

                // Status is read from the same address that SendShutterSettings writes the mode
                // to, so the read value is cast straight to ShutterStatus flags.
                registerData = parent.ReadFpgaRegister(controlRegisterAddress);
                bits = (ShutterStatus)registerData;

                return bits;
            }

            /// <summary>
            /// Get the interlock flag for the UV lamp.
            /// </summary>
            public bool InterlockIsOk()
            {
                ShutterStatus bits = GetShutterStatus();
                // Each helper does its own USB read, so checking several flags in a row means
                // several reads, and the flags may come from different moments.
                return ((bits & ShutterStatus.InterlockIsOk) == ShutterStatus.InterlockIsOk) ? true : false;
            }

            /// <summary>
            /// Get the lamp temperature status flag for the UV lamp.
            /// </summary>
            public bool LampIsCool()
            {
                ShutterStatus bits = GetShutterStatus();
                return ((bits & ShutterStatus.LampIsCool) == ShutterStatus.LampIsCool) ? true : false;
            }

            /// <summary>
            /// Get the shutter status flag for the UV lamp.
            /// </summary>
            public bool ShutterIsOpen()
            {
                ShutterStatus bits = GetShutterStatus();
                return ((bits & ShutterStatus.ShutterIsOpen) == ShutterStatus.ShutterIsOpen) ? true : false;
            }

            /// <summary>
            /// Get the shutter remote status flag for the UV lamp.
            /// </summary>
            public bool ShutterIsClosed()
            {
                ShutterStatus bits = GetShutterStatus();
                return ((bits & ShutterStatus.ShutterIsClosed) == ShutterStatus.ShutterIsClosed) ? true : false;
            }
        }
    }
}
