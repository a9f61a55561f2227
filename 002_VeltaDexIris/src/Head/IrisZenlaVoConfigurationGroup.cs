/*
 * Reads a binary head-configuration file from the install folder and hands out its records by
 * 1-based number. The file opens with three numeric text fields, each ended by a byte-10
 * separator, which become the X factor, X offset and thermal compensation. The bytes after them
 * are cut into 36-byte records, and each record becomes an IrisZenlaVoHeadConfiguration built with
 * those three shared values. All parsing happens once in the constructor; later calls only read
 * the stored list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using VeltaDex.Head;


namespace VeltaDex.Iris.Head
{
    public class IrisZenlaVoConfigurationGroup
    {
        /// <summary>
        /// One entry per 36-byte record, in file order; GetConfiguration maps number N to entry
        /// N-1.
        /// </summary>
        private List<IrisZenlaVoHeadConfiguration> alData;
        private double xFactor;
        private double xOffset;
        private double thermalCompensation;

        public IrisZenlaVoConfigurationGroup(string configFile)
        {
            string pathToConfigFile = IrisGlobalConfigObject.installFolderPath + configFile;

            alData = new List<IrisZenlaVoHeadConfiguration>();

            // configFile is joined to the install folder by plain concatenation, so it must carry
            // any separator needed; a missing file fails here before Load opens it.
            if (!File.Exists(IrisGlobalConfigObject.installFolderPath + configFile))
            {
                string fileName = Path.GetFileName(configFile);
                throw new FileNotFoundException(string.Format("Could not find configuration file {0}.", configFile));
            }

            Load(IrisGlobalConfigObject.installFolderPath + configFile);
        }

        private void Load(string configFile)
        {
            BinaryReader readConfigFile = null;

            try
            {
                readConfigFile = new BinaryReader(new FileStream(configFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                //Firing parameters here
                int fileLength = (int)readConfigFile.BaseStream.Length;
                List<byte> bufferedData = new List<byte>(readConfigFile.ReadBytes(fileLength));

                int setOffset = bufferedData.IndexOf(10);

                int chunkSize = 36;
                byte splitter = 10;

                string readChars = "";

                // Each pass takes the bytes before the next separator as text. Example: fields
                // 1.5, 0.25 and 3, each followed by byte 10, set xFactor 1.5, xOffset 0.25 and
                // thermalCompensation 3, and leave the first record at the front of the buffer.
                for (int valueCount = 0; valueCount < 3; valueCount++)
                {
                    if (setOffset < 0)
                    {
                        throw new ApplicationException(string.Format("Configuration file {0} is corrupt.", configFile));
                    }

                    for (int charCount = 0; charCount < setOffset; charCount++)
                    {
                        // Each byte becomes one char; the invariant culture expects '.' as the
                        // decimal point, and empty or non-numeric text makes Double.Parse throw.
                        readChars += (char)bufferedData[charCount];
                    }

                    switch (valueCount)
                        {
                            case 0:
                                xFactor = Double.Parse(readChars, CultureInfo.InvariantCulture);
                                break;
                            case 1:
                                xOffset = Double.Parse(readChars, CultureInfo.InvariantCulture);
                                break;
                            case 2:
                                thermalCompensation = Double.Parse(readChars, CultureInfo.InvariantCulture);
                                break;
                        }

                    // Drops the field plus its separator (setOffset + 1 bytes), so the buffer
                    // always starts at the next unread byte.
                    bufferedData.RemoveRange(0, setOffset = setOffset + 1);
                    readChars = "";
                    setOffset = bufferedData.IndexOf(splitter);
                }
                // Example: 100 bytes left gives two records, and the last 28 bytes are ignored;
                // fewer than 36 bytes gives no records.
                while (bufferedData.Count >= chunkSize)
                {
                    byte[] configData;
                    configData = bufferedData.GetRange(0, chunkSize).ToArray();
                    alData.Add(new IrisZenlaVoHeadConfiguration(configData, xFactor, xOffset, thermalCompensation));
                    bufferedData.RemoveRange(0, chunkSize);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (readConfigFile != null)
                {
                    readConfigFile.Close();
                }
            }
        }



        public IrisZenlaVoHeadConfiguration GetConfiguration(int alNumber)
        {
            // Example: with 4 records, 1 to 4 are accepted, while 0 or 5 throws.
            if(alNumber - 1 >= alData.Count || alNumber <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("ALNumber out of range.  Got {0}, acceptable values are 1 - {1}.", alNumber, alData.Count));
            }
            return alData[alNumber - 1];
        }

        public double XFactor
        {
            get { return xFactor; }
        }

        public double XOffset
        {
            get { return xOffset; }
        }

        public double ThermalCompensation
        {
            get { return thermalCompensation; }
        }
    }
}
