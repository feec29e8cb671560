/*
 * Holds one bin-lift arm sensor setting and converts it to and from a semicolon-separated line.
 * Parse takes the waste type from the first field and decides from the second whether a provider
 * name is present. That choice sets an offset of 0 or 1, which the provider helpers add to every
 * later index. The serial helper serves both SerialPort and Keyboard lines, and the shell helper
 * serves MTDataShell lines. ToString always writes the provider name, so its output is read back
 * with offset 1.
 */
using System;

namespace GenLib.Configuration
{
    [Serializable]
    public class ArmLiftSensorSetting
    {
        /// <summary>
        /// Pins are single bits, and Any is all three combined (1|2|4 = 7).
        /// </summary>
        [Flags]
        public enum PinsFlag
        {
            None = 0,
            Pin1Dcd = 1,
            Pin6Dsr = 2,
            Pin8Cts = 4,
            Any = 7
        }
        public int Index;

        private int m_MTDataInputIndex = 1;
        /// <summary>
        /// A shallow copy gives an independent object because every field is a value type, an enum
        /// or an immutable string.
        /// </summary>
        public ArmLiftSensorSetting Clone()
        {
            return MemberwiseClone() as ArmLiftSensorSetting;
        }

        private string m_wasteType = null;
        public string WasteType 
        { get { return m_wasteType; }
          set 
            {
                // Null or empty becomes string.Empty, so once set the property never returns null;
                // before the first set it is still null.
                if(string.IsNullOrEmpty(value))
                {
                    m_wasteType = string.Empty;
                    return;
                }
                // Normalises the list: " a, b,,c " becomes "a,b,c". An entry of only spaces
                // survives the split and ends up empty after trimming.
                string[] ss = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for(int i=0; i<ss.Length; ++i)
                {
                    ss[i] = ss[i].Trim();
                }
                m_wasteType = string.Join(",", ss);
            }
        }

        private bool m_enabled;
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        private DataProviderType m_dataProvider;
        public DataProviderType DataProvider
        {
            get { return m_dataProvider; }
            set { m_dataProvider = value; }
        }

        [System.ComponentModel.DefaultValue(1)]
        public int MTDataInputIndex
        {
            get { return m_MTDataInputIndex; }
            set { m_MTDataInputIndex = value; }
        }

        private string m_ComPort;
        public string ComPort
        {
            get { return m_ComPort; }
            set { m_ComPort = value; }
        }

        private int m_BaudRate = 9600;
        [System.ComponentModel.DefaultValue(9600)]
        public int BaudRate
        {
            get { return m_BaudRate; }
            set { m_BaudRate = value; }
        }

        private PinsFlag m_pin = PinsFlag.Any;
        public PinsFlag Pin
        {
            get { return m_pin; }
            set { m_pin = value; }
        }

        /// <summary>
        /// The field default is Switch, but Parse uses GenV when the sensor type field is empty.
        /// </summary>
        private ArmLiftSensorType m_SensorType = ArmLiftSensorType.Switch;
        public ArmLiftSensorType SensorType
        {
            get { return m_SensorType; }
            set { m_SensorType = value; }
        }

        private const char Seperator = ';';
        public static ArmLiftSensorSetting Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            string[] split = s.Split(new char[] { Seperator }, StringSplitOptions.None);
            // At least four fields are required. With a provider name present, a serial or
            // keyboard line needs five, because the sensor type is read from index 3 plus the
            // offset.
            if (split.Length < 4)
            {
                return null;
            }
            ArmLiftSensorSetting setting = new ArmLiftSensorSetting();
            try
            {
                setting.WasteType = split[0];
                int arrayOffset = 0;
                DataProviderType provider;
                // "Glass;SerialPort;COM2;19200;Switch;6;True" names its provider, so the offset is
                // 1. "Glass;COM2;;Switch" does not, so it falls back to SerialPort with offset 0
                // and gets baud 9600, pin Any and Enabled true.
                if (Enum.TryParse<DataProviderType>(split[1], out provider))
                {
                    arrayOffset = 1;
                }
                else
                {
                    provider = DataProviderType.SerialPort;
                }
                setting.DataProvider = provider;
                // For any other provider value, the setting comes back with only WasteType and
                // DataProvider filled in.
                if (provider == DataProviderType.SerialPort || provider == DataProviderType.Keyboard)
                {
                    ParseSerialPortSetting(setting, split, arrayOffset);
                }
                else if (provider == DataProviderType.MTDataShell)
                {
                    ParseMTDataShellSetting(setting, split, arrayOffset);
                }
            }
            catch (FormatException)
            {
                // Only FormatException from Int32.Parse ends here. An unknown sensor-type name
                // makes Enum.Parse throw ArgumentException, and a too-short line throws
                // IndexOutOfRangeException; both reach the caller.
                return null;
            }
            return setting;
        }

        private static void ParseSerialPortSetting(ArmLiftSensorSetting item, string[] p, int offset)
        {
            // Field layout after the offset: 1 port, 2 baud, 3 sensor type, 4 pin number, 5
            // enabled flag. An empty baud gives 9600 and an empty type gives GenV.
            item.ComPort = p[1 + offset];
            if (!string.IsNullOrEmpty(p[2 + offset]))
                item.BaudRate = Int32.Parse(p[2 + offset]);
            else
                item.BaudRate = 9600;

            if (!string.IsNullOrEmpty(p[3 + offset]))
                item.SensorType = (ArmLiftSensorType)Enum.Parse(typeof(ArmLiftSensorType), p[3 + offset], true);
            else
                item.SensorType = ArmLiftSensorType.GenV;

            // The pin is read only for Switch sensors; for other types Pin keeps its current
            // value. Pin numbers 1, 6 and 8 map to their flags; any other number, a non-number or
            // a missing field gives Any.
            if (item.SensorType == ArmLiftSensorType.Switch)
            {
                PinsFlag pin = PinsFlag.Any;
                if (p.Length > (4 + offset))
                {
                    int iPin = 0;
                    if (Int32.TryParse(p[4 + offset], out iPin))
                    {
                        switch (iPin)
                        {
                            case 1: pin = PinsFlag.Pin1Dcd; break ;
                            case 6: pin = PinsFlag.Pin6Dsr; break ;
                            case 8: pin = PinsFlag.Pin8Cts; break ;
                            default: pin = PinsFlag.Any; break ;
                        }
                    }
                }
                item.Pin = pin;
            }

            bool enabled = true;
            // bool.TryParse leaves false on failure, so the flag is reset to true. A missing or
            // unreadable field means enabled; only a parsable "False" disables the sensor.
            if (p.Length > (5 + offset) && (false == bool.TryParse(p[5 + offset], out enabled)))
            {
                enabled = true;
            }
            item.Enabled = enabled;
        }

        private static void ParseMTDataShellSetting(ArmLiftSensorSetting item, string[] p, int offset)
        {
            // Shell layout after the offset: 1 sensor type, 2 input index (Switch only), 3 enabled
            // flag.
            string stype = p[1 + offset];
            if (!string.IsNullOrEmpty(stype))
                item.SensorType = (ArmLiftSensorType)Enum.Parse(typeof(ArmLiftSensorType), stype, true);
            else
                item.SensorType = ArmLiftSensorType.GenV;

            if (item.SensorType == ArmLiftSensorType.Switch)
            {
                int mtDataInput = 1;
                if (p.Length > (2 + offset))
                    Int32.TryParse(p[2 + offset], out mtDataInput);
                item.MTDataInputIndex = mtDataInput;
            }
            
            bool enabled = true;
            if (p.Length > (3 + offset) && (false == bool.TryParse(p[3 + offset], out enabled)))
            {
                enabled = true;
            }
            item.Enabled = enabled;
        }

        private static void ParseKeyboardSetting(ArmLiftSensorSetting item, string[] p, int offset)
        {
            string stype = p[1 + offset];
            if (!string.IsNullOrEmpty(stype))
                item.SensorType = (ArmLiftSensorType)Enum.Parse(typeof(ArmLiftSensorType), stype, true);
            else
                item.SensorType = ArmLiftSensorType.GenV;

            bool enabled = true;
            if (p.Length > (3 + offset) && (false == bool.TryParse(p[3 + offset], out enabled)))
            {
                enabled = true;
            }
            item.Enabled = enabled;
        }
        

        public override string ToString()
        {
            // SerialPort and Keyboard write port, baud and pin, the layout Parse reads for both;
            // every other provider uses the shorter layout of sensor type, input index and
            // enabled flag.
            if (DataProvider == DataProviderType.SerialPort || DataProvider == DataProviderType.Keyboard)
            {
                // Any has no case of its own and is written as "0", which Parse maps back to Any
                // through its default branch.
                string pin = "0";
                switch (this.Pin)
                {
                    case PinsFlag.None:
                        pin = string.Empty;
                        break ;
                    case PinsFlag.Pin1Dcd: 
                        pin = "1";
                        break ;
                    case PinsFlag.Pin6Dsr:
                        pin = "6";
                        break;
                    case PinsFlag.Pin8Cts:
                        pin = "8";
                        break;
                }
                return string.Join(";", new string[] {
                    WasteType, 
                    DataProvider.ToString(),
                    ComPort,
                    BaudRate.ToString(),
                    SensorType.ToString(),
                    pin,
                    Enabled.ToString()
                }) ;
            }

            return string.Join(";", new string[] {
                    WasteType, 
                    DataProvider.ToString(),
                    SensorType.ToString(),
                    MTDataInputIndex.ToString(),
                    Enabled.ToString()
                }) ;
        }
    }
}
