using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using VeltaDex.Global;

namespace VeltaDex.Iris {
    /// <summary>
    /// A named UV lamp mode from bulbModes.xml: print direction and, for each lamp, whether it is
    /// on and its shutter and power for each pass direction. The file is a fragment of BulbMode
    /// elements read and written with XmlFileLoader and XmlFileSaver.
    /// </summary>
    [Serializable]
    public class BulbMode {
        [XmlAttribute("name")]
        public string Name = "";
        /// <summary>
        /// New modes are editable; modes shipped with the machine are marked false in the file.
        /// </summary>
        [XmlAttribute("editable")]
        public bool Editable = true;
        [XmlAttribute("direction")]
        public ModeDirection Direction = ModeDirection.Unidirectional;
        public BulbSetting LeftBulb = new BulbSetting();
        public BulbSetting RightBulb = new BulbSetting();

        public BulbMode() {
        }

        /// <summary>
        /// The combo boxes show modes by name.
        /// </summary>
        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Reads every mode in the file, in file order. A missing or empty file gives an empty
        /// list; a malformed one throws.
        /// </summary>
        public static List<BulbMode> LoadBulbModes(string file) {
            if (!File.Exists(file) || new FileInfo(file).Length == 0) {
                return new List<BulbMode>();
            }
            return XmlFileLoader.LoadFile<BulbMode>(file);
        }

        /// <summary>
        /// Rewrites the file with the given modes. If the write fails, XmlFileSaver puts the old
        /// file back.
        /// </summary>
        public static void WriteBulbModes(List<BulbMode> modes, string file) {
            XmlFileSaver.SaveFile<BulbMode>(modes, file);
        }

        /// <summary>
        /// Adds one mode at the end of the file, keeping the modes already there.
        /// </summary>
        public static void AppendBulbModeToFile(BulbMode mode, string file) {
            List<BulbMode> modes = LoadBulbModes(file);
            modes.Add(mode);
            WriteBulbModes(modes, file);
        }
    }

    /// <summary>
    /// One lamp's part of a BulbMode. Power percentages are 0-100 and only matter while the
    /// shutter for that direction is open.
    /// </summary>
    [Serializable]
    public class BulbSetting {
        [XmlAttribute("lampOn")]
        public bool LampOn;
        [XmlAttribute("forwardShutter")]
        public ShutterState ForwardShutterState = ShutterState.Closed;
        [XmlAttribute("forwardPower")]
        public int ForwardHighPowerPercentage;
        [XmlAttribute("reverseShutter")]
        public ShutterState ReverseShutterState = ShutterState.Closed;
        [XmlAttribute("reversePower")]
        public int ReverseHighPowerPercentage;
    }
}
