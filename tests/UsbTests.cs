/*
 * Checks the USB device classes against the simulated Machine boards. Each test calls
 * Machine.Reset first so that board flags and contents set by another test don't carry over.
 * Unplugged or muted boards must raise USBExpressDeviceException, FPGA registers must round-trip
 * through UsbFpgaCore, and a firmware update from an Intel HEX file must land in the board's
 * flash.
 */
using System;
using System.Linq;
using DoubleBoardLib;
using VeltaDex.Hosts;
using VeltaDex.USB;
using Xunit;

namespace VeltaDex.Tests
{
    public class UsbTests
    {
        [Fact]
        public void MissingOrMuteBoardGivesUsbExpressDeviceException()
        {
            Machine.Reset();
            Machine.Board<VacuumBoard>().Plugged = false;
            // An unplugged board already fails at Init.
            Assert.Throws<USBExpressDeviceException>(() => new InkVacDoubleBoard().Init("irisvacuum_"));

            Machine.Board<VacuumBoard>().Plugged = true;
            InkVacDoubleBoard vacuum = new InkVacDoubleBoard();
            vacuum.Init("irisvacuum_");
            try
            {
                // Muting after a good Init makes the next status read throw; finally still
                // disposes the device.
                Machine.Board<VacuumBoard>().Mute = true;
                Assert.Throws<USBExpressDeviceException>(() => vacuum.GetBoardStatus());
            }
            finally
            {
                vacuum.Dispose();
            }
        }

        [Fact]
        public void FpgaRegistersWriteThenReadThroughUsbFpgaCore()
        {
            Machine.Reset();
            string bitstream = System.IO.Path.GetTempFileName();
            // A temporary file of 3000 zero bytes serves as the image file.
            System.IO.File.WriteAllBytes(bitstream, new byte[3000]);
            UsbFpgaCore core = new UsbFpgaCore();
            try
            {
                Assert.True(core.Init(0xFAB, 0x321D));
                Assert.Equal("IrisCarriage0001", core.GetEepromID());
                core.LoadFPGAImage(bitstream);

                Assert.True(core.LoadFpgaRegister(24, 0x45));
                Assert.Equal(0x45, core.ReadFpgaRegister(24));

                // Position counter: set through the staging register, then follows the encoder.
                core.LoadFpgaRegister32(4, 1000);
                // The counter is set before the encoder moves, so the 250 counts below add onto
                // the loaded 1000.
                core.LoadFpgaRegister(128, 0);
                Machine.CarriageLinearEncoderCounts += 250;
                core.LoadFpgaRegister(8, 2);
                // 1000 loaded plus 250 encoder counts gives 1250.
                Assert.Equal(1250, core.ReadFpgaRegister32(8));
            }
            finally
            {
                core.Dispose();
                System.IO.File.Delete(bitstream);
            }
        }

        [Fact]
        public void FirmwareUpdateWritesTheHexImageInBootloaderMode()
        {
            Machine.Reset();
            string hex = System.IO.Path.GetTempFileName();
            // Two data records (the second on page 1) and EOF.
            System.IO.File.WriteAllLines(hex, new[] { ":0400000012AB34CD3E", ":02020000BEEF4F", ":00000001FF" });
            try
            {
                // The device opened on the next line is the one asked for by the
                // "irisbulkink_0001~" ID after this jump.
                MUSBExpressDevice.GetDevice("irisbulkink_").JumpToBootloader();
                MUSBExpressDevice device = MUSBExpressDevice.GetDevice("irisbulkink_0001~");
                int lastPercent = 0;
                Assert.True(device.UpdateFirmware(hex, p => lastPercent = p, "0042"));
                device.Reset();

                BulkInkSensorBoard board = Machine.Board<BulkInkSensorBoard>();
                // The first record carries 4 bytes at address 0, and the second carries 2 bytes at
                // address 0x0200, hence the Skip(0x200) below.
                Assert.Equal(new byte[] { 0x12, 0xAB, 0x34, 0xCD }, board.Flash.Take(4).ToArray());
                Assert.Equal(new byte[] { 0xBE, 0xEF }, board.Flash.Skip(0x200).Take(2).ToArray());
                Assert.Equal(100, lastPercent);
                Assert.Equal("irisbulkink_0042", MUSBExpressDevice.GetDevice("irisbulkink_").GetDeviceID());
            }
            finally
            {
                System.IO.File.Delete(hex);
            }
        }
    }
}
