using System;

namespace VeltaDex.Iris
{
    /// <summary>
    /// Bit numbers of the FPGA control register, as VeltaDex.USB.FpgaControlRegister uses them.
    /// </summary>
    public static class FpgaRegisters
    {
        public const int HeadReset = 0;
        public const int ImageFifoReset = 1;
        public const int TimedFireEnabled = 2;
        public const int PLLEnabled = 3;
        public const int HeadControllerReset = 4;
        public const int HeadAutoResetEnable = 5;
    }
}
