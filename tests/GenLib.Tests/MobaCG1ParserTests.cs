/*
 * Builds CG1 emptying records in memory and feeds them to the parser's open, load and close
 * functions, reached through the alias P. Record lays out the flagged event-data sections, then
 * wraps them with the start marker, version, total length, Fletcher-16 checksum, info byte and end
 * marker. Load opens a fresh parser state and loads one frame into it. One test decodes every
 * field of a good record; the others damage a single byte or pad the sections, then check the
 * error code and that the state stays opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using P = GenLib.Periphery.Scale.ScaleMobaCG1RS232Parser;

namespace GenLib.Tests
{
    /// <summary>
    /// A Moba CG1 "emptying data" record built byte by byte as the parser reads it:
    /// 0xED, version, total length (u16), event data, Fletcher-16 of the event data (u16), info, 0xED.
    /// Every section starts with its own u16 member-flag word; values are little-endian.
    /// </summary>
    public class MobaCG1ParserTests
    {
        /// <summary>
        /// Each value is laid out by its runtime type: a byte as itself, a short or ushort as 2
        /// bytes, an int or uint as 4, and anything else is unboxed as a float, so other values
        /// must be boxed floats. BitConverter writes in the host's byte order.
        /// </summary>
        private static byte[] Bytes(params object[] values) => values.SelectMany(v =>
            v is byte b ? new[] { b } : v is ushort u ? BitConverter.GetBytes(u) : v is short s ? BitConverter.GetBytes(s)
            : v is int i ? BitConverter.GetBytes(i) : v is uint n ? BitConverter.GetBytes(n) : BitConverter.GetBytes((float)v)).ToArray();

        private static byte[] Record(int spareBytes = 0)
        {
            byte[] data = Bytes(
                (ushort)0xBC,                                                   // device number, time, transponder, weighing, way point
                (ushort)0x03, (ushort)2, (ushort)7,                             // customer 2, truck 7
                (ushort)0xFF, (byte)43, (byte)47, (byte)13, (byte)13, (byte)6, (ushort)2020, (ushort)492, (short)-60,
                (ushort)0x0B, (byte)4, (byte)0xDE, (byte)0xAD, (byte)0xBE, (byte)0xEF, (byte)2, // identifier, type
                (ushort)0x13B, (byte)5).Concat("AB123".Select(c => (byte)c)).Concat(Bytes( // plate, brutto, netto, tara, id
                (ushort)0x07, 15230, (byte)1, (byte)1, (ushort)0x01, 12890, (ushort)0x01, 2340, 492u,
                (ushort)0x06, 51.5f, -0.25f)).Concat(new byte[spareBytes]).ToArray(); // way point latitude, longitude
            // Fletcher-16 runs over the event data only: both running sums are taken mod 255, and
            // sum1 goes in the low byte with sum2 in the high byte.
            int sum1 = 0, sum2 = 0;
            foreach (byte b in data) { sum1 = (sum1 + b) % 255; sum2 = (sum2 + sum1) % 255; }
            var frame = new List<byte> { 0xED, 0x01 };
            // The total length counts the whole frame, which is the data plus 8 bytes: start,
            // version, two length bytes, two checksum bytes, info and end.
            frame.AddRange(Bytes((ushort)(data.Length + 8)));
            frame.AddRange(data);
            // 0x5A is the info byte, which comes back as d.info.
            frame.AddRange(Bytes((ushort)(sum1 | sum2 << 8), (byte)0x5A, (byte)0xED));
            return frame.ToArray();
        }

        private static uint Load(byte[] frame, out P.EmptyingDataDeserialization d)
        {
            d = new P.EmptyingDataDeserialization();
            // The parser must be opened successfully before a frame can be loaded.
            Assert.Equal(P.EMPTYINGDATADESERIALIZATION_CODE_SUCCESS, P.EmptyingDataDeserialization_open(ref d));
            return P.EmptyingDataDeserialization_load(ref d, frame, (uint)frame.Length);
        }

        [Fact]
        public void ValidRecordIsDecoded()
        {
            Assert.Equal(P.EMPTYINGDATADESERIALIZATION_CODE_SUCCESS, Load(Record(), out var d));
            Assert.Equal(P.EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_LOADED, d.state);
            var e = d.eventData;
            Assert.Equal(new[] { 1, 0x5A, 2, 7 }, new int[] { d.version, d.info, e.deviceNumber.customerNumber, e.deviceNumber.truckNumber });
            var t = e.timeStructure;
            // The five bytes after the time flag word are seconds, minutes, hours, day and month,
            // followed by a u16 year, u16 milliseconds and a signed u16 time zone.
            Assert.Equal(new DateTime(2020, 6, 13, 13, 47, 43, 492), new DateTime(t.years, t.months, t.days, t.hours, t.minutes, t.seconds, t.milliseconds));
            Assert.Equal(-60, t.timeZone);
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, e.transponderInfo.identifier.Take(e.transponderInfo.identifierLen));
            Assert.Equal(2, e.transponderInfo.type);
            var w = e.weighingInfo;
            Assert.Equal("AB123", new string(w.vehicleRegistrationPlate.Take(w.vehicleRegistrationPlateLen).Select(b => (char)b).ToArray()));
            // The decimals and unit of brutto are the two single bytes after its value.
            Assert.Equal(new long[] { 15230, 1, 1, 12890, 2340, 492 }, new long[] { w.brutto.value, w.brutto.decimals, w.brutto.unit, w.netto.value, w.tara.value, w.id });
            Assert.Equal((51.5f, -0.25f), (e.wayPoint.latitude, e.wayPoint.longitude));

            P.EmptyingDataDeserialization_close(ref d);
            Assert.Equal(P.EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_CLOSED, d.state);
        }

        /// <summary>
        /// Each row gives an offset into the frame, counted from the end when negative, the byte to
        /// write there, and the error expected. Offset 20 lies inside the event data after the
        /// 4-byte header, so only the checksum can catch it, and offset 2 is the low byte of the
        /// length.
        /// </summary>
        public static IEnumerable<object[]> Faults() => new[]
        {
            new object[] { 20, 0x44, P.EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGCHECKSUM },   // a data byte changed in transit
            new object[] { 0, 0x7E, P.EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGSTARTPATTERN },
            new object[] { 1, 0x11, P.EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGVERSIONNUMBER },
            new object[] { 2, 0x10, P.EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH },
            new object[] { -1, 0x7E, P.EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGENDPATTERN },
        };

        [Theory]
        [MemberData(nameof(Faults))]
        public void DamagedRecordIsRefused(int offset, int value, ushort expected)
        {
            byte[] frame = Record();
            frame[offset < 0 ? frame.Length + offset : offset] = (byte)value;
            Assert.Equal(expected, Load(frame, out var d));
            // A refused load leaves the state at OPENED rather than LOADED.
            Assert.Equal(P.EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_OPENED, d.state);
        }

        /// <summary>
        /// Padding after the sections is counted in both the length and the checksum, so only
        /// parsing that ends one byte short of the stated length can refuse it.
        /// </summary>
        [Fact]
        public void RecordWhoseSectionsEndBeforeItsLengthIsRefused()
        {
            // A spare byte after the flagged sections, counted in the length and the checksum.
            Assert.Equal(P.EMPTYINGDATADESERIALIZATION_ERROR_BYTESTREAMWRONGLENGTH, Load(Record(1), out var d));
            Assert.Equal(P.EmptyingDataDeserializationState.EMPTYINGDATADESERIALIZATIONSTATE_OPENED, d.state);
        }
    }
}
