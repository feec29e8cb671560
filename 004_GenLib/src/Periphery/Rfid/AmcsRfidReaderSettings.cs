/*
 * Settings object for the AMCS RFID reader, opened in place by the property grid. The reader's
 * own settings are not part of this code, so it carries none yet.
 */
using System;

namespace GenLib.Periphery.Rfid
{
    [Serializable]
    public class AmcsRfidReaderSettings
    {
    }
}
