/*
 * Holds one swath as an ordered list of HeadLoad objects, plus a header byte list and a reversed
 * flag. Callers build it by appending loads. They can then pad it with new loads at the front or
 * back, each sized like the current first load, or trim loads from either end. Reverse flips load
 * order and marks the swath, while Clear empties the loads and resets the mark but keeps the
 * header. CountDrops walks every byte of every load and sums a per-byte table value; a static
 * constructor fills the default 256-entry table once, before the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeltaDex.Head
{
    public partial class HeadSwath
    {
        #region Members

        /// <summary>
        /// Set only through Header. No constructor assigns it, so it is null until a caller does.
        /// </summary>
        private List<byte> headerBytes;
        /// <summary>
        /// Index 0 is the front that PadHeadLoadsFront and RemoveHeadLoadsFront act on, and the
        /// first load's data length sizes every padded load.
        /// </summary>
        private List<HeadLoad> headLoads;
        /// <summary>
        /// Records whether load order has been flipped. Reverse sets it, Clear resets it, and
        /// SetReversed overrides it without touching the order.
        /// </summary>
        private bool reversedSwath;

        /// <summary>
        /// Indexed by byte value 0 to 255, shared by all instances, and read by the parameterless
        /// CountDrops.
        /// </summary>
        private static int[] dropCountLookupTable;

        #endregion


        #region Methods

        //gives back a copy of the given headswath
        public HeadSwath(HeadSwath copy)
        {
             // Builds a new list, so adding or removing loads on either swath leaves the other's
             // list as it was; the HeadLoad objects in it are the same instances. Header is not
             // assigned here and stays null.
             this.headLoads = new List<HeadLoad>(copy.headLoads);
             reversedSwath = copy.reversedSwath;
        }

        public HeadSwath()
        {
            // Starts empty and unreversed, with no header.
            this.headLoads = new List<HeadLoad>();
            reversedSwath = false;
        }

        public void Add(HeadLoad load)
        {
            this.headLoads.Add(load);
        }

        /// <summary>
        /// Appends in array order after any existing loads.
        /// </summary>
        public void AddRange(HeadLoad[] loadArray)
        {
            this.headLoads.AddRange(loadArray);
        }

        /// <summary>
        /// Appends in list order after any existing loads.
        /// </summary>
        public void AddRange(List<HeadLoad> loadList)
        {
            this.headLoads.AddRange(loadList);
        }

        public void Clear()
        {
            // Empties the loads and resets the reversed flag; Header is left as is.
            this.headLoads.Clear();
            reversedSwath = false;
        }

        public void BlankLoads()
        {
            // Calls Clear on every load but keeps each in the list, so Count and the swath length
            // are unchanged.
            int headLoadCount = this.headLoads.Count;
            for (int i = 0; i < headLoadCount; i++)
            {
                this.headLoads[i].Clear();
            }
        }

        public HeadLoad this[int index]
        {
            get
            {
                // An index at or past Count returns null instead of throwing. A negative index
                // still reaches the list and throws ArgumentOutOfRangeException.
                if (this.headLoads.Count > index)
                {
                    return this.headLoads[index];
                }
                else
                {
                    return null;
                }
            }
        }

        public void Reverse()
        {
            // Flips load order in place and sets the flag. Calling it twice restores the order but
            // leaves the flag true.
            this.headLoads.Reverse();
            this.reversedSwath = true;
        }

        public void SetReversed(bool reversed)
        {
            // Changes only the flag; load order is untouched.
            this.reversedSwath = reversed;
        }

        //Uses the length of the first headload's data as the size of the new loads.
        public void PadHeadLoads(int loadsToAdd, int loadSize)
        {
            // The loadSize argument only matters for an empty swath; otherwise the first load's
            // length replaces it, so every padded load matches. With a 64-byte first load and
            // loadsToAdd 3, three 64-byte loads are appended.
            if (this.headLoads.Count > 0)
            {
                loadSize = this.headLoads[0].LoadData.Length;
            }

            // Zero or negative counts add nothing; without this check the do-while would always
            // add one load.
            if (loadsToAdd > 0)
            {
                do
                {
                    this.headLoads.Add(new HeadLoad(loadSize));
                    loadsToAdd--;
                } while (loadsToAdd > 0);
            }
        }

        public void PadHeadLoads(int loadsToAdd)
        {
            // Fallback size when there is no first load to copy.
            int loadSize = 32;

            if (this.headLoads.Count > 0)
            {
                loadSize = this.headLoads[0].LoadData.Length;
            }

            // Same guard as above: a count of zero or less appends nothing.
            if (loadsToAdd > 0)
            {
                do
                {
                    this.headLoads.Add(new HeadLoad(loadSize));
                    loadsToAdd--;
                } while (loadsToAdd > 0);
            }
        }

        /// <summary>
        /// Inserts each new load at index 0, so all padding ends up ahead of the existing loads.
        /// The size follows the same first-load rule as PadHeadLoads and is fixed before any
        /// insert.
        /// </summary>
        public void PadHeadLoadsFront(int loadsToAdd, int loadSize)
        {
            if (this.headLoads.Count > 0)
            {
                loadSize = this.headLoads[0].LoadData.Length;
            }

            if (loadsToAdd > 0)
            {
                do
                {
                    this.headLoads.Insert(0, new HeadLoad(loadSize));
                    loadsToAdd--;
                } while (loadsToAdd > 0);
            }
        }

        public void PadHeadLoadsFront(int loadsToAdd)
        {
            // Front padding with the same 32-byte fallback for an empty swath.
            int loadSize = 32;

            if (this.headLoads.Count > 0)
            {
                loadSize = this.headLoads[0].LoadData.Length;
            }

            // A count of zero or less inserts nothing.
            if (loadsToAdd > 0)
            {
                do
                {
                    this.headLoads.Insert(0, new HeadLoad(loadSize));
                    loadsToAdd--;
                } while (loadsToAdd > 0);
            }
        }

        public void RemoveHeadLoads(int loadsToRemove)
        {
            // Drops loads from the back; a count at or above Count empties the swath. With 10
            // loads and loadsToRemove 3, indexes 7 to 9 go. A negative count passes this check,
            // and RemoveRange throws.
            if (loadsToRemove < this.headLoads.Count)
            {
                this.headLoads.RemoveRange(this.headLoads.Count - loadsToRemove, loadsToRemove);
            }
            else
            {
                this.headLoads.Clear();
            }
        }

        public void RemoveHeadLoadsFront(int loadsToRemove)
        {
            // Drops loads from the front under the same rules. With 10 loads and a count of 3,
            // indexes 0 to 2 go; a count of Count or more clears everything.
            if (loadsToRemove < this.headLoads.Count)
            {
                this.headLoads.RemoveRange(0, loadsToRemove);
            }
            else
            {
                this.headLoads.Clear();
            }
        }

        /// <summary>
        /// Sums lookupTable[b] over every byte b of every load. The table needs at least 256
        /// entries, since any byte value can index it. With a table where t[3] = 2 and t[0] = 0,
        /// one load holding bytes {3, 0, 3} gives 4.
        /// </summary>
        public double CountDrops(int[] lookupTable)
        {
            int j;

            // Accumulated as double, so a total past Int32.MaxValue does not wrap.
            double drops = 0;

            int headLoadCount = this.headLoads.Count;

            int byteCount;

            byte[] loadData;

            for (int i = 0; i < headLoadCount; i++)
            {
                loadData = this.headLoads[i].LoadData;

                byteCount = loadData.Length;

                for (j = 0; j < byteCount; j++)
                {
                    drops += lookupTable[loadData[j]];
                }
            }

            return drops;
        }

        public double CountDrops()
        {
            // Uses the static table filled by the static constructor.
            return this.CountDrops(HeadSwath.dropCountLookupTable);
        }

        public byte[] ToBytes()
        {
            // Passes 512 to the ToBytes overload that takes an int.
            return this.ToBytes(512);
        }

        #endregion

        #region Properties

        public int Count
        {
            get
            {
                return this.headLoads.Count;
            }
        }

        public bool Reversed
        {
            get
            {
                return this.reversedSwath;
            }
        }

        public List<byte> Header
        {
            get
            {
                // Returned and stored by reference, so BasePrinthead.GetHeadSwathHeader hands out
                // this same list.
                return this.headerBytes;
            }
            set
            {
                this.headerBytes = value;
            }
        }

        #endregion

        /// <summary>
        /// Runs once, before HeadSwath is first used, filling dropCountLookupTable with a fixed
        /// value for each byte value from 0 to 255.
        /// </summary>
        static HeadSwath()
        {
            // 256 entries so that every byte value read in CountDrops is a valid index.
            dropCountLookupTable = new int[256];

            dropCountLookupTable[0] = 0;
            dropCountLookupTable[1] = 1;
            dropCountLookupTable[2] = 1;
            dropCountLookupTable[3] = 2;
            dropCountLookupTable[4] = 1;
            dropCountLookupTable[5] = 2;
            dropCountLookupTable[6] = 2;
            dropCountLookupTable[7] = 3;
            dropCountLookupTable[8] = 1;
            dropCountLookupTable[9] = 2;
            dropCountLookupTable[10] = 2;
            dropCountLookupTable[11] = 3;
            dropCountLookupTable[12] = 2;
            dropCountLookupTable[13] = 3;
            dropCountLookupTable[14] = 3;
            dropCountLookupTable[15] = 4;
            dropCountLookupTable[16] = 1;
            dropCountLookupTable[17] = 2;
            dropCountLookupTable[18] = 2;
            dropCountLookupTable[19] = 3;
            dropCountLookupTable[20] = 2;
            dropCountLookupTable[21] = 3;
            dropCountLookupTable[22] = 3;
            dropCountLookupTable[23] = 4;
            dropCountLookupTable[24] = 2;
            dropCountLookupTable[25] = 3;
            dropCountLookupTable[26] = 3;
            dropCountLookupTable[27] = 4;
            dropCountLookupTable[28] = 3;
            dropCountLookupTable[29] = 4;
            dropCountLookupTable[30] = 4;
            dropCountLookupTable[31] = 5;
            dropCountLookupTable[32] = 1;
            dropCountLookupTable[33] = 2;
            dropCountLookupTable[34] = 2;
            dropCountLookupTable[35] = 3;
            dropCountLookupTable[36] = 2;
            dropCountLookupTable[37] = 3;
            dropCountLookupTable[38] = 3;
            dropCountLookupTable[39] = 4;
            dropCountLookupTable[40] = 2;
            dropCountLookupTable[41] = 3;
            dropCountLookupTable[42] = 3;
            dropCountLookupTable[43] = 4;
            dropCountLookupTable[44] = 3;
            dropCountLookupTable[45] = 4;
            dropCountLookupTable[46] = 4;
            dropCountLookupTable[47] = 5;
            dropCountLookupTable[48] = 2;
            dropCountLookupTable[49] = 3;
            dropCountLookupTable[50] = 3;
            dropCountLookupTable[51] = 4;
            dropCountLookupTable[52] = 3;
            dropCountLookupTable[53] = 4;
            dropCountLookupTable[54] = 4;
            dropCountLookupTable[55] = 5;
            dropCountLookupTable[56] = 3;
            dropCountLookupTable[57] = 4;
            dropCountLookupTable[58] = 4;
            dropCountLookupTable[59] = 5;
            dropCountLookupTable[60] = 4;
            dropCountLookupTable[61] = 5;
            dropCountLookupTable[62] = 5;
            dropCountLookupTable[63] = 6;
            dropCountLookupTable[64] = 1;
            dropCountLookupTable[65] = 2;
            dropCountLookupTable[66] = 2;
            dropCountLookupTable[67] = 3;
            dropCountLookupTable[68] = 2;
            dropCountLookupTable[69] = 3;
            dropCountLookupTable[70] = 3;
            dropCountLookupTable[71] = 4;
            dropCountLookupTable[72] = 2;
            dropCountLookupTable[73] = 3;
            dropCountLookupTable[74] = 3;
            dropCountLookupTable[75] = 4;
            dropCountLookupTable[76] = 3;
            dropCountLookupTable[77] = 4;
            dropCountLookupTable[78] = 4;
            dropCountLookupTable[79] = 5;
            dropCountLookupTable[80] = 2;
            dropCountLookupTable[81] = 3;
            dropCountLookupTable[82] = 3;
            dropCountLookupTable[83] = 4;
            dropCountLookupTable[84] = 3;
            dropCountLookupTable[85] = 4;
            dropCountLookupTable[86] = 4;
            dropCountLookupTable[87] = 5;
            dropCountLookupTable[88] = 3;
            dropCountLookupTable[89] = 4;
            dropCountLookupTable[90] = 4;
            dropCountLookupTable[91] = 5;
            dropCountLookupTable[92] = 4;
            dropCountLookupTable[93] = 5;
            dropCountLookupTable[94] = 5;
            dropCountLookupTable[95] = 6;
            dropCountLookupTable[96] = 2;
            dropCountLookupTable[97] = 3;
            dropCountLookupTable[98] = 3;
            dropCountLookupTable[99] = 4;
            dropCountLookupTable[100] = 3;
            dropCountLookupTable[101] = 4;
            dropCountLookupTable[102] = 4;
            dropCountLookupTable[103] = 5;
            dropCountLookupTable[104] = 3;
            dropCountLookupTable[105] = 4;
            dropCountLookupTable[106] = 4;
            dropCountLookupTable[107] = 5;
            dropCountLookupTable[108] = 4;
            dropCountLookupTable[109] = 5;
            dropCountLookupTable[110] = 5;
            dropCountLookupTable[111] = 6;
            dropCountLookupTable[112] = 3;
            dropCountLookupTable[113] = 4;
            dropCountLookupTable[114] = 4;
            dropCountLookupTable[115] = 5;
            dropCountLookupTable[116] = 4;
            dropCountLookupTable[117] = 5;
            dropCountLookupTable[118] = 5;
            dropCountLookupTable[119] = 6;
            dropCountLookupTable[120] = 4;
            dropCountLookupTable[121] = 5;
            dropCountLookupTable[122] = 5;
            dropCountLookupTable[123] = 6;
            dropCountLookupTable[124] = 5;
            dropCountLookupTable[125] = 6;
            dropCountLookupTable[126] = 6;
            dropCountLookupTable[127] = 7;
            dropCountLookupTable[128] = 1;
            dropCountLookupTable[129] = 2;
            dropCountLookupTable[130] = 2;
            dropCountLookupTable[131] = 3;
            dropCountLookupTable[132] = 2;
            dropCountLookupTable[133] = 3;
            dropCountLookupTable[134] = 3;
            dropCountLookupTable[135] = 4;
            dropCountLookupTable[136] = 2;
            dropCountLookupTable[137] = 3;
            dropCountLookupTable[138] = 3;
            dropCountLookupTable[139] = 4;
            dropCountLookupTable[140] = 3;
            dropCountLookupTable[141] = 4;
            dropCountLookupTable[142] = 4;
            dropCountLookupTable[143] = 5;
            dropCountLookupTable[144] = 2;
            dropCountLookupTable[145] = 3;
            dropCountLookupTable[146] = 3;
            dropCountLookupTable[147] = 4;
            dropCountLookupTable[148] = 3;
            dropCountLookupTable[149] = 4;
            dropCountLookupTable[150] = 4;
            dropCountLookupTable[151] = 5;
            dropCountLookupTable[152] = 3;
            dropCountLookupTable[153] = 4;
            dropCountLookupTable[154] = 4;
            dropCountLookupTable[155] = 5;
            dropCountLookupTable[156] = 4;
            dropCountLookupTable[157] = 5;
            dropCountLookupTable[158] = 5;
            dropCountLookupTable[159] = 6;
            dropCountLookupTable[160] = 2;
            dropCountLookupTable[161] = 3;
            dropCountLookupTable[162] = 3;
            dropCountLookupTable[163] = 4;
            dropCountLookupTable[164] = 3;
            dropCountLookupTable[165] = 4;
            dropCountLookupTable[166] = 4;
            dropCountLookupTable[167] = 5;
            dropCountLookupTable[168] = 3;
            dropCountLookupTable[169] = 4;
            dropCountLookupTable[170] = 4;
            dropCountLookupTable[171] = 5;
            dropCountLookupTable[172] = 4;
            dropCountLookupTable[173] = 5;
            dropCountLookupTable[174] = 5;
            dropCountLookupTable[175] = 6;
            dropCountLookupTable[176] = 3;
            dropCountLookupTable[177] = 4;
            dropCountLookupTable[178] = 4;
            dropCountLookupTable[179] = 5;
            dropCountLookupTable[180] = 4;
            dropCountLookupTable[181] = 5;
            dropCountLookupTable[182] = 5;
            dropCountLookupTable[183] = 6;
            dropCountLookupTable[184] = 4;
            dropCountLookupTable[185] = 5;
            dropCountLookupTable[186] = 5;
            dropCountLookupTable[187] = 6;
            dropCountLookupTable[188] = 5;
            dropCountLookupTable[189] = 6;
            dropCountLookupTable[190] = 6;
            dropCountLookupTable[191] = 7;
            dropCountLookupTable[192] = 2;
            dropCountLookupTable[193] = 3;
            dropCountLookupTable[194] = 3;
            dropCountLookupTable[195] = 4;
            dropCountLookupTable[196] = 3;
            dropCountLookupTable[197] = 4;
            dropCountLookupTable[198] = 4;
            dropCountLookupTable[199] = 5;
            dropCountLookupTable[200] = 3;
            dropCountLookupTable[201] = 4;
            dropCountLookupTable[202] = 4;
            dropCountLookupTable[203] = 5;
            dropCountLookupTable[204] = 4;
            dropCountLookupTable[205] = 5;
            dropCountLookupTable[206] = 5;
            dropCountLookupTable[207] = 6;
            dropCountLookupTable[208] = 3;
            dropCountLookupTable[209] = 4;
            dropCountLookupTable[210] = 4;
            dropCountLookupTable[211] = 5;
            dropCountLookupTable[212] = 4;
            dropCountLookupTable[213] = 5;
            dropCountLookupTable[214] = 5;
            dropCountLookupTable[215] = 6;
            dropCountLookupTable[216] = 4;
            dropCountLookupTable[217] = 5;
            dropCountLookupTable[218] = 5;
            dropCountLookupTable[219] = 6;
            dropCountLookupTable[220] = 5;
            dropCountLookupTable[221] = 6;
            dropCountLookupTable[222] = 6;
            dropCountLookupTable[223] = 7;
            dropCountLookupTable[224] = 3;
            dropCountLookupTable[225] = 4;
            dropCountLookupTable[226] = 4;
            dropCountLookupTable[227] = 5;
            dropCountLookupTable[228] = 4;
            dropCountLookupTable[229] = 5;
            dropCountLookupTable[230] = 5;
            dropCountLookupTable[231] = 6;
            dropCountLookupTable[232] = 4;
            dropCountLookupTable[233] = 5;
            dropCountLookupTable[234] = 5;
            dropCountLookupTable[235] = 6;
            dropCountLookupTable[236] = 5;
            dropCountLookupTable[237] = 6;
            dropCountLookupTable[238] = 6;
            dropCountLookupTable[239] = 7;
            dropCountLookupTable[240] = 4;
            dropCountLookupTable[241] = 5;
            dropCountLookupTable[242] = 5;
            dropCountLookupTable[243] = 6;
            dropCountLookupTable[244] = 5;
            dropCountLookupTable[245] = 6;
            dropCountLookupTable[246] = 6;
            dropCountLookupTable[247] = 7;
            dropCountLookupTable[248] = 5;
            dropCountLookupTable[249] = 6;
            dropCountLookupTable[250] = 6;
            dropCountLookupTable[251] = 7;
            dropCountLookupTable[252] = 6;
            dropCountLookupTable[253] = 7;
            dropCountLookupTable[254] = 7;
            dropCountLookupTable[255] = 8;

        }

    }
}
