/*
 * Names four orderings of A, B and C, each with a fixed integer value.
 */
using System;

namespace VeltaDex.Iris.Head
{
    #region Sequence Type enumerated type
    [Flags]
    public enum ZenlaVoCE2Sequence : int
    {
        ABC = 36,
        ACB = 24,

        CAB = 18,
        CBA = 6,
    }

    #endregion Sequence Type enumerated type

}
