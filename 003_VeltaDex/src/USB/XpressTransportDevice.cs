/*
 * Handles the USB link to one Xpress device. Init looks up the device by ID, and message calls
 * serialize an XpressMessage, send it, wait for a reply and deserialize it into a new instance of
 * the requested type. Each layer retries: Send tries the write up to five times, SendReceive makes
 * up to five send-and-receive rounds, and SendReceiveMessage makes up to two SendReceive calls.
 * All traffic from every instance goes through one static lock, so only one exchange is in flight
 * at a time. After Dispose, the disposing flag makes later exchanges return null without touching
 * the device.
 */
using System;
using System.Runtime.InteropServices;

using RENVAREL.VeltaDex.MessageProtocol;

namespace VeltaDex.USB
{
    public abstract partial class XpressTransportDevice
    {
        protected bool disposing;
        protected bool initialized;
        protected string deviceID;
        protected MUSBExpressDevice expressDevice;
        
        /// <summary>
        /// Static, so all instances share it. Send takes it again inside SendReceive, which works
        /// because C# locks are reentrant on the same thread.
        /// </summary>
        protected static object expressSyncLock = new object();
        
        public XpressTransportDevice()
        {
        }

        /// <summary>
        /// Sets disposing first so that exchanges started afterwards return null. The device is
        /// disposed only if Init succeeded.
        /// </summary>
        public void Dispose()
        {
            disposing = true;
            if( initialized )
            {
                expressDevice.Dispose();
            }
        } 

        public virtual void Init(String deviceIdString)
        {
            deviceID = deviceIdString;

            // A null or empty ID throws before any driver call, as does a device the driver can't
            // return; in both cases initialized stays false.
            if ((null == deviceID) || (0 == deviceID.Length))
            {
                throw new USBExpressDeviceException("No device ID was specified.");
            }

            // specify to the driver the particular press that we want to talk to
            expressDevice = MUSBExpressDevice.GetDevice(deviceID);
            if (null == expressDevice)
            {
                throw new USBExpressDeviceException(
                    String.Format("Failed to get a response from device {0}!", deviceID));
            }

            // set the initialized flag
            initialized = true;
        }

        /// <summary>
        /// This sets the ID (name) that is written to the non-volatile memory used by the SRC hw.
        /// This will affect how we identify the USB device in Windows and via the USB API.
        /// </summary>
        public void SetSerialNumberString(String serialNumberString)
        {
            XpressDeviceSetupMessage msg = new XpressDeviceSetupMessage();
            msg.SerialNumberString = serialNumberString;
            SendReceiveMessage(msg, typeof(XpressDeviceSetupMessage));
        }

        protected bool Send(byte[] sendBuf)
        {
            lock (XpressTransportDevice.expressSyncLock)
            {
                int i = 0;
                UInt32 retChars = 0;
                Int32 mmResult;
                // Pinning keeps the buffer's address valid for the native write. A result of 0
                // counts as success, and the handle is freed on both the success path and the
                // give-up path.
                GCHandle pinnedSendHandle = GCHandle.Alloc(sendBuf, GCHandleType.Pinned);
                IntPtr pSendPtr = pinnedSendHandle.AddrOfPinnedObject();
                do
                {
                    mmResult = expressDevice.Write(pSendPtr, (uint)sendBuf.Length, ref retChars);
                    if (0 == mmResult)
                    {
                        pinnedSendHandle.Free();
                        return (true);
                    }
                    i++;
                } while (i < 5);
                pinnedSendHandle.Free();
                return (false);
            }
        }


        protected byte[] SendReceive(byte[] sendBuffer)
        {
            int i;
            byte[] buf = null;

            lock (XpressTransportDevice.expressSyncLock)
            {
                if (disposing == true)
                {
                    return null;
                }

                i = 0;
                try
                {
                    // Each round counts a failed send, or a null reply from Receive, as one failed
                    // attempt. The first non-null reply is returned, and null comes back once five
                    // attempts have failed. Any exception raised inside is rewrapped as a
                    // USBExpressDeviceException carrying the device ID.
                    while (i < 5)
                    {
                        bool ok = Send(sendBuffer);

                        if (ok == false)
                        {
                            i++;
                            if (i > 5)
                            {
                                throw new USBExpressDeviceException(
                                    String.Format("Error sending to USB device:  {0}", deviceID));
                            }
                            else
                            {
                                continue;
                            }
                        }

                        buf = Receive();

                        if (null != buf)
                        {
                            return (buf);
                        }
                        else
                        {
                            i++;
                            if (i > 5)
                            {
                                throw new USBExpressDeviceException(
                                    String.Format("Error reading from USB device:  {0}", deviceID));
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    throw new USBExpressDeviceException(
                        String.Format("Unknown error communicating with USB device:  {0}", deviceID),
                        e
                        );
                }
                return (null);
            }
        }

        protected XpressMessage SendReceiveMessage(XpressMessage sendMessage, Type returnType)
        {
            byte[] receiveBuffer = null;

            // Returns null until Init has set a device.
            if (expressDevice == null)
            {
                return (null);
            }

            if (returnType.IsSubclassOf(typeof(XpressMessage)))
            {

                XpressMessage inMsg;

                lock (XpressTransportDevice.expressSyncLock)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on
                    // returnType; FromByteArray later fills this instance from the reply.
                    inMsg = (XpressMessage)Activator.CreateInstance(returnType);
                    if (disposing == false)
                    {
                        // Makes up to two SendReceive calls and stops at the first reply; each
                        // call can itself make five rounds of up to five writes.
                        for (int i = 0; ((i < 2) && (null == receiveBuffer)); i++)
                        {
                            receiveBuffer = SendReceive(XpressMessage.ToByteArray(sendMessage));
                        }
                    }
                }

                if (null != receiveBuffer)
                {
                    XpressMessage.FromByteArray(receiveBuffer,
                        ref inMsg);
                    return inMsg;
                }
                else
                {
                    return null;
                }
            }

            // if we got here, returnType is not descended from XpressMessage
            throw new TypeLoadException(
                String.Format("Type {0} is not descended from XpressMessage.", returnType.ToString()));
        }

		/// <summary>
		/// Static, so usable before Init; both methods pass the device string and an enable flag to
		/// ManagedCUSBExpressDevice.EnableDevice.
		/// </summary>
		public static bool EnableDevice( string deviceString )
		{
			return ManagedCUSBExpressDevice.EnableDevice(deviceString, true);
		}
		public static bool DisableDevice( string deviceString )
		{
			return ManagedCUSBExpressDevice.EnableDevice(deviceString, false);
		}

        public string DeviceID
        {
            get { return this.deviceID; }
        }

        public string FirmwareVersion
        {
            get
            {
                // Needs Init first, since expressDevice stays null until then.
                return this.expressDevice.GetRevision();
            }
        }

        public struct DeviceVersion
        {
            public DeviceVersion(uint highVersion, uint lowVersion)
            {
                this.HighVersion = highVersion;
                this.LowVersion = lowVersion;
            }

            public override string ToString()
            {
                // Formats as High.Low, so (1, 4) gives "1.4".
                return string.Format("{0}.{1}", HighVersion, LowVersion);
            }

            public uint HighVersion;
            public uint LowVersion;

        }
    }
}
