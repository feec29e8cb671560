/*
 * Holds one weighbridge scale's settings: an identity, the serial or TCP connection parameters,
 * the scale model with per-model settings, a beep on vehicle weight, and inbound and outbound
 * direction settings. The constructor gives each instance a fresh Id. GetConnDesc uses
 * DataProviderType to choose which connection fields to describe. Demo and direction settings are
 * built on first read, so their getters never return null. LinkedCameras merges camera links from
 * the directions enabled in ValidDirections.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using GenLib.Configuration;
using GenLib.Periphery.Scale;

namespace WeighbridgeModule.Config.Scale
{
    [Serializable]
    public class ScaleSettings
    {
        public UnitOfMessure TargetUnit;

        /// <summary>
        /// Every new instance gets a new GUID string as Id and a metric default unit; an Id set
        /// later replaces it.
        /// </summary>
        public ScaleSettings()
        {
            Id = Guid.NewGuid().ToString();
            DefaultUom = UnitOfMessure.Metric;
        }

        public int Index { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }

        public string Port { get; set; } = "COM1";

        public int BaudRate { get; set; } = 9600;

        public int DataBits { get; set; } = 7;

        public Parity Parity { get; set; }

        public StopBits StopBits { get; set; } = StopBits.One;

        public string TcpServerHostName { get; set; }
        public int TcpServerPort { get; set; }

        /// <summary>
        /// With the default serial values this gives "Serial Port:"COM1"; Baud:9600; DataBits:7;
        /// Parity:None; StopBits:One", because Parity defaults to the enum's zero value, None.
        /// </summary>
        public string GetConnDesc()
        {
            if (this.DataProviderType == DataProviderType.SerialPort)
            {
                return string.Format("Serial Port:\"{0}\"; Baud:{1}; DataBits:{2}; Parity:{3}; StopBits:{4}",
                    this.Port, this.BaudRate, this.DataBits, this.Parity, this.StopBits);
            }
            else if (this.DataProviderType == DataProviderType.TcpServer)
            {
                return string.Format("TCP Server: \"{0}:{1}\"",
                    this.TcpServerHostName, this.TcpServerPort);
            }
            // Any other provider type gives a readable "Invalid" text instead of throwing.
            return string.Format("Invalid: {0}", this.DataProviderType);
        }

        public DataProviderType DataProviderType { get; set; }

        ScaleType m_typeOfScale = ScaleType.Bilanciai_DFront;
        public ScaleType TypeOfScale
        {
            get => m_typeOfScale;
            set => m_typeOfScale = value;
        }
        public UnitOfMessure DefaultUom { get; set; }
        public string LinkedPrinter { get; set; }

        /// <summary>
        /// A new list is built on each read, so adding to it does not change either direction's
        /// links. With both directions enabled, inbound cameras come before outbound ones.
        /// </summary>
        public List<ScaleCameraLinkSettings> LinkedCameras
        {
            get
            {
                List<ScaleCameraLinkSettings> cameras = new List<ScaleCameraLinkSettings>();
                if (this.ValidDirections.HasFlag( ScaleDirection.Inbound))
                {
                    cameras.AddRange(this.InboundSettings.LinkedCameras);
                }
                if (this.ValidDirections.HasFlag(ScaleDirection.Outbound))
                {
                    cameras.AddRange(this.OutboundSettings.LinkedCameras);
                }

                return cameras;
            }
        }

        private ScaleDemoSetting m_demoSettings;
        /// <summary>
        /// The first read creates the settings and fills them with demo data. After a null is
        /// assigned, the next read builds them again.
        /// </summary>
        public ScaleDemoSetting ScaleDemoSettings
        {
            get
            {
                if (m_demoSettings == null)
                {
                    m_demoSettings = new ScaleDemoSetting();
                    m_demoSettings.GenerateDemoData();
                }
                return m_demoSettings;
            }
            set => m_demoSettings = value;
        }

        public ScaleBilanciaiD400Setting ScaleBilanciaiD400Settings { get; set; }

        public ScaleMettlerToledoIND570Setting ScaleMettlerToledoIND570Settings { get; set; }

        /// <summary>
        /// A weight at this level, in kilograms, is the threshold for the beep; it defaults to 100.
        /// </summary>
        public int BeepSoundWeightThresholdInKg { get; set; } = 100;

        public string BeepSoundFileName {get; set;}
        /// <summary>
        /// These static names are shared by every scale instance, not stored per scale.
        /// </summary>
        public static string BeepSoundFolderName = "SoundFiles";
        public static string DefaultBeepSoundFileName = "VehicleOnWeighbridge.mp3";

        public bool BeepSoundEnabled { get; set; }


        public ScaleDirection ValidDirections { get; set; } = ScaleDirection.Inbound | ScaleDirection.Outbound;

        private ScaleDirectionSettings m_inboundSettings;
        /// <summary>
        /// A null backing field is replaced on read by new settings tied to the inbound direction,
        /// so callers such as LinkedCameras can dereference it directly.
        /// </summary>
        public ScaleDirectionSettings InboundSettings
        {
            get
            {
                if (m_inboundSettings == null)
                {
                    m_inboundSettings = new ScaleDirectionSettings()
                    {
                        Direction = ScaleDirection.Inbound
                    };
                }
                return m_inboundSettings;
            }
            set => m_inboundSettings = value;
        }
        private ScaleDirectionSettings m_outboundSettings;
        /// <summary>
        /// This works the same way as InboundSettings, with the direction fixed to Outbound.
        /// </summary>
        public ScaleDirectionSettings OutboundSettings
        {
            get
            {
                if (m_outboundSettings == null)
                {
                    m_outboundSettings = new ScaleDirectionSettings()
                    {
                        Direction = ScaleDirection.Outbound
                    };
                }

                return m_outboundSettings;
            }
            set => m_outboundSettings = value;
        }
    }
}
