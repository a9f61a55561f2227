using System;
using System.Collections.Generic;

namespace VeltaDex.Iris.Head {
    /// <summary>
    /// A IrisZenlaVoHeadConfiguration instance contains all information for a head configuration that can be
    /// optimized.  The waveform, fire pulse, and sequence warrant adjustment during tests of the head.
    /// </summary>
    public class IrisZenlaVoHeadConfiguration {
        private byte[] configData;
        private Double xFactor;
        private Double xOffset;
        private Double thermalCompensation;

        public IrisZenlaVoHeadConfiguration( byte[] configData, Double xFactor, Double xOffset, Double thermalCompensation ) {
            // Keeps its own copy, so later changes to the caller's array do not affect this
            // configuration.
            this.configData = new byte[ configData.Length ];
            configData.CopyTo( this.configData, 0 );
            this.xFactor = xFactor;
            this.xOffset = xOffset;
            this.thermalCompensation = thermalCompensation;
        }

        public Double GetOptimizedFiringVoltage( Double inkAnalogueVoltage ) {
            // Linear mapping. For example, a factor of 1.2, an input of 20 and an offset of 3 give
            // 21.
            Double optVoltage = xFactor * inkAnalogueVoltage - xOffset;
            return optVoltage;
        }

        //this is called by Printhead->Head's LoadConfigurationData method
        public byte[] GetConfigData( ZenlaVoCE2Sequence firingSequence ) {
            byte lastByte = 0;
            int configDataSum = 0;
            byte[] retData = new byte[ configData.Length ];
            List<byte> outList = new List<byte>();

            configData.CopyTo( retData, 0 );
            // Byte 14 carries the firing sequence, so it is set before the checksum is summed.
            retData[ 14 ] = ( byte )( int )firingSequence;
            retData[ 34 ] = 0;
 			for ( int i = 0;i < retData.Length;i++ ) {
 				configDataSum += retData[ i ];   
			}
            // The sum covers every byte, with byte 34 cleared first. Byte 34 then becomes the
            // two's-complement negation of the sum's low byte. For example, a sum of 0x1234 gives
            // 0xCC.
            lastByte = ( byte ) ~configDataSum;
            retData[ 34 ] = ( byte )( lastByte + 1 ); //lastByte + 1 = item35/index34 in the configuration file (hex value)

            //here we have newData[index]=configData[index], for index = 0 to sizeof(configData), index+=2
            foreach ( byte b in retData ) {
                outList.Add( b );
                outList.Add( b );
            }
            return outList.ToArray();
        }

        public Double ThermalCompensation {
            get {
                return ( this.thermalCompensation );
            }
        }

        public int NumberOfDrops {
            get {
                // Byte 13 holds the drop count minus one, for example 6 means 7 drops.
                return ( configData[ 13 ] + 1 );
            }
        }
    }

}
