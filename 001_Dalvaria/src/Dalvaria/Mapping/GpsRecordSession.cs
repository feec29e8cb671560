/*
 * Records a GPS track as a list of timestamped positions, finds the position in effect at a given
 * moment, and stores the track in a binary file. GpsRecordSession holds the list, the session's
 * start and end times, a modified flag and a file name. Append grows the list as fixes arrive.
 * Save and Load move the whole list through GpsData.Write and GpsData.Read, and each one that
 * succeeds clears Modified and remembers the file name. GpsData pairs a position with the local
 * time it was recorded and knows its fixed-size record form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Dalvaria.Mapping
{
    public class GpsRecordSession : IDisposable
    {
        /// <summary>
        /// Both times are set when the object is created, so an unloaded session's start is its
        /// creation time; Load and Save carry them as ticks.
        /// </summary>
        private DateTime m_startTime = DateTime.Now; 
        private DateTime m_endTime = DateTime.Now;

        /// <summary>
        /// Set when Append stores a record and cleared by Load and Save; changes made through the
        /// Data list do not set it.
        /// </summary>
        private bool m_modified = false;
        public bool Modified
        {
            get { return m_modified; }
        }

        private string m_filename;

        public void Load(string filename)
        {
            FileStream fs = null;

            try
            {
                // File layout is two Int64 tick values (start, end) followed by GpsData records of
                // RecordSize bytes, as written by Save.
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                int sizeofGpsData = GpsData.RecordSize;
                // Count divides the whole file length, header included, by the record size.
                long count = fs.Length / sizeofGpsData;
                
                BinaryReader reader = new BinaryReader(fs);
                m_startTime = new DateTime(reader.ReadInt64());
                m_endTime = new DateTime(reader.ReadInt64());

                // The list is cleared before any record is read, so if a read throws, the list
                // holds only the records read so far, the times are already replaced and Modified
                // keeps its old value.
                m_data.Clear();

                for(int index = 0; index < count; ++index)
                {
                    m_data.Add(GpsData.Read(reader));
                }

                m_modified = false;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
            }

            // Reached only when loading succeeded, because the catch rethrows; the name then
            // replaces any name that Filename built from the times.
            m_filename = filename;
        }

        public void Save(string filename)
        {
            FileStream fs = null;

            try
            {
                // FileMode.Create truncates an existing file, so its old contents are gone even if
                // the writing below then fails.
                fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);

                BinaryWriter writer = new BinaryWriter(fs);
                writer.Write(m_startTime.Ticks);
                writer.Write(m_endTime.Ticks);

                for (int index = 0; index < m_data.Count; ++index)
                {
                    m_data[index].Write(writer);
                }

                m_modified = false;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
            }

            // Set only after a complete write, so a failed save keeps the earlier name.
            m_filename = filename;
        }

        public DateTime StartTime
        {
            get { return m_startTime; }
        }

        public DateTime EndTime
        {
            get { return m_endTime; }
        }

        private List<GpsData> m_data = new List<GpsData>();
        /// <summary>
        /// Returns the live list, not a copy: additions or removals made by callers are written by
        /// Save but do not set Modified.
        /// </summary>
        public List<GpsData> Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// The offset is measured from StartTime; for example, a span of five minutes looks up the
        /// record in effect at StartTime plus 5 minutes.
        /// </summary>
        public GpsData? GetAt(TimeSpan timeSpan)
        {
            return this.GetAt(m_startTime + timeSpan);
        }

        /// <summary>
        /// Scans linearly for the last record whose Time is at or before the query and whose
        /// successor, if any, is later, assuming time order as Append adds records. With records at
        /// 10:00, 10:05 and 10:10, a query for 10:07 gives the 10:05 record, 10:20 gives 10:10, and
        /// 09:59 gives null because no record qualifies.
        /// </summary>
        public GpsData? GetAt(DateTime time)
        {
            if (m_data.Count == 0)
            {
                return null;
            }

            GpsData? result = null;

            for (int i = 0; i < m_data.Count; ++i)
            {
                GpsData current = m_data[i];
         
                if (current.Time <= time)
                {
                    // The final record matches any later time; any other record matches only when
                    // the next one is after the query.
                    if (i == m_data.Count - 1 || m_data[i+1].Time > time)
                    {
                        result = current;
                        break;
                    }
                }
            }

            return result;
        }

        public string Filename
        {
            get
            {
                // When no file has been loaded or saved, a name is built from the times, e.g.
                // "2024-03-05_02_15_00~02_40_10". "HH" is the 24-hour clock, so morning and
                // afternoon times differ.
                if (m_filename == null)
                {
                    m_filename = string.Format("{0:yyyy-MM-dd_HH_mm_ss}~{1:HH_mm_ss}", m_startTime, m_endTime);
                }

                return m_filename;
            }
        }

        /// <summary>
        /// EndTime moves to now on every call, even when the fix is dropped as a repeat, so the
        /// session's end follows the last fix received.
        /// </summary>
        public void Append(Cydelio.mvGPSPos pos)
        {
            m_endTime = DateTime.Now;

            if (m_data.Count > 0)
            {
                Cydelio.mvGPSPos lastPos = m_data[m_data.Count - 1].Pos;

                // Only point, heading, speed and altitude are compared; a fix equal to the last
                // stored one in all four is not stored and leaves Modified unchanged.
                if (pos.oPt == lastPos.oPt &&
                    pos.nHeading == lastPos.nHeading &&
                    pos.nSpeedKMh == lastPos.nSpeedKMh && 
                    pos.nAltitudeMetres == lastPos.nAltitudeMetres)
                {
                    return;
                }
            }

            // The GpsData constructor stamps the record with the current local time, not with a
            // time carried in the position.
            GpsData data = new GpsData(pos);
            m_data.Add(data);
            m_modified = true;
        }

        public void Dispose()
        {

        }
    }

    [Serializable]
    public struct GpsData
    {
        /// <summary>
        /// Local time of recording. Files store it as an OLE date, and DateTime.FromOADate rounds
        /// to the millisecond when reading, so a reloaded time can differ slightly from the saved
        /// one.
        /// </summary>
        public DateTime Time;
        public Cydelio.mvGPSPos Pos;

        /// <summary>
        /// A record's size in a file: the struct's marshalled layout, with the time as an OLE
        /// date, the position's latitude and longitude, speed, heading and altitude, and 4 bytes
        /// of padding.
        /// </summary>
        public const int RecordSize = 40;

        public GpsData(Cydelio.mvGPSPos pos)
        {
            Time = DateTime.Now;
            Pos = pos;
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(Time.ToOADate());
            writer.Write(Pos.oPt.nLat);
            writer.Write(Pos.oPt.nLong);
            writer.Write(Pos.nSpeedKMh);
            writer.Write(Pos.nHeading);
            writer.Write(Pos.nAltitudeMetres);
            // An Int32 zero pads the record to RecordSize; Read skips these bytes.
            writer.Write(0);
        }

        internal static GpsData Read(BinaryReader reader)
        {
            GpsData data = new GpsData();
            // The whole record is read as one block; if the stream ends early,
            // EndOfStreamException is thrown instead of returning a partial record.
            byte[] buf = reader.ReadBytes(RecordSize);
            if (buf.Length < RecordSize)
            {
                throw new EndOfStreamException();
            }
            data.Time = DateTime.FromOADate(BitConverter.ToDouble(buf, 0));
            // Offsets follow the order used by Write: time at 0, latitude at 8, longitude at 16,
            // then speed, heading and altitude as Int32 at 24, 28 and 32. Bytes 36 to 39 are
            // ignored, and position fields that are not in the record keep their default values.
            data.Pos.oPt.nLat = BitConverter.ToDouble(buf, 8);
            data.Pos.oPt.nLong = BitConverter.ToDouble(buf, 16);
            data.Pos.nSpeedKMh = BitConverter.ToInt32(buf, 24);
            data.Pos.nHeading = BitConverter.ToInt32(buf, 28);
            data.Pos.nAltitudeMetres = BitConverter.ToInt32(buf, 32);
            return data;
        }
    }
}
