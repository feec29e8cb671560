using GenLib.Utils;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WeighbridgeModule
{
    //Contains general shared UI functions not specific to object types.
    static class Shared
    {
        //Set UI text label control to either a specific string or a label-specific empty string.
        public static void SetLabelText(Label label, string text, string nullText)
        {
            // Null and empty text both count as empty, and show nullText in grey.
            if (string.IsNullOrEmpty(text))
            {
                label.Text = nullText;
                label.ForeColor = SystemColors.GrayText;
            }
            else
            {
                label.Text = text;
                label.ForeColor = SystemColors.WindowText;
            }
        }

        //Set UI text toolstrip label control to either a specific string or a label-specific empty string.
        public static void SetLabelText(ToolStripLabel label, string text, string nullText)
        {
            if (string.IsNullOrEmpty(text))
            {
                label.Text = nullText;
                label.ForeColor = SystemColors.GrayText;
            }
            else
            {
                label.Text = text;
                label.ForeColor = SystemColors.WindowText;
            }
        }

        public static void SetStyledLabel(Label label, string text, LabelStyle style)
        {
            Color fg = SystemColors.WindowText;
            // The background defaults to the parent's colour, so a label with no special style
            // blends in. The label must have a parent.
            Color bg = label.Parent.BackColor;
            switch (style)
            {
                // Styles not listed here keep the default window-text colour on the parent's
                // background.
                case LabelStyle.NotImportant:
                    fg = Color.Gray;
                    break;
                case LabelStyle.Warning:
                    bg = Color.Wheat;
                    break;
                case LabelStyle.Error:
                    bg = Color.Pink;
                    break;
                case LabelStyle.Fatal:
                    fg = Color.White;
                    bg = Color.Firebrick;
                    break;
            }

            label.Text = text;
            label.ForeColor = fg;
            label.BackColor = bg;
        }

        private class FormLocationSize
        {
            public Point Location { get; set; }
            public Size Size { get; set; }
            public FormWindowState WindowState { get; set; }
        }
        private static Dictionary<string, FormLocationSize> _formLocSize = new Dictionary<string, FormLocationSize>();
        public static void SaveFormLocationAndSize(Form form)
        {
            if (form == null)
                return;
            // The key is the form's type name. All instances of one form class share one saved
            // entry, and each save overwrites the last.
            string formKey = form.GetType().Name;
            _formLocSize[formKey] = new FormLocationSize
            {
                Location = form.Location,
                Size = form.Size,
                WindowState = form.WindowState
            };
        }

        public static void RestoreFormLocationAndSize(Form form)
        {
            if (form == null)
                return;
            string formKey = form.GetType().Name;
            FormLocationSize formLocSize = null;
            if (_formLocSize.TryGetValue(formKey, out formLocSize))
            {
                // A minimised state is never restored. The form comes back as Normal, so it does
                // not reopen hidden in the taskbar.
                if (formLocSize.WindowState == FormWindowState.Minimized)
                {
                    formLocSize.WindowState = FormWindowState.Normal;
                }
                form.WindowState = formLocSize.WindowState;
                // Saved size and location are applied only in the Normal state, and skipped when
                // the form is Maximized. StartPosition is set to Manual before Location, because
                // the form's own start position setting would otherwise take over when it is
                // shown.
                if (form.WindowState == FormWindowState.Normal)
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Size = formLocSize.Size;
                    form.Location = formLocSize.Location;
                }
            }
        }

        private static readonly string LogSource = "Shared";

        public static Exception FindInnerMostException(Exception ex)
        {
            if (ex == null)
                return null;
            if (ex.InnerException == null)
                return ex;
            // This follows InnerException down to the last one. For example, A wrapping B wrapping
            // C returns C, and an exception with no inner exception returns itself.
            return FindInnerMostException(ex.InnerException);   //Recursive loop
        }


        //ISO 8601
        //Needed to get rid of annoying warnings from SQLite when converting string containing slashes (e.g. "2014/02/20") - since we don't want
        //SQLite to convert these to javascript date doubles (which it does automatically even though we disabled DATETIME_AS_STRING).
        public static readonly string SortableDateFormat = "yyyy-MM-dd";

        public static string GetSortableDateString(DateTime? date)
        {
            // A null date gives an empty string, not a formatted value.
            if (date.HasValue)
                return date.Value.ToString(SortableDateFormat);
            return string.Empty;
        }

        //Assume incoming strings are locale-agnostic (parsed as such in configuration file, and also from remote SQL sources)...
        public static DateTime? ParseDateString(string s)
        {
            DateTime dt;
            // TryParse uses the current culture's date rules. Null or unparseable input gives
            // null.
            if (DateTime.TryParse(s, out dt))
                return dt;
            return null;
        }

        public static string GetLocalShortDateString(string s)
        {
            DateTime? dt = ParseDateString(s);
            // The result is shown in the current culture's short date format. Input that fails to
            // parse gives an empty string.
            if (dt != null)
                return dt.Value.ToShortDateString();
            return string.Empty;
        }

        //These functions are helpful for parsing and converting date/time data from the client UI to Weighbridge database,
        //also vice-versa when reading dates from Weighbridge database for display to end user.
        //When converting these values to a yyyy-MM-dd hh:mm:ss format suitable for SQLite database, always use the ToString() command from the result.
        //Will return null if the value passed in is invalid...
        public static DateTime? GetSQLCompatibleDateTimeUtc(object value)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                DateTime dt = Convert.ToDateTime(value);
                // Years before 1753 give null rather than a date.
                if (dt.Year < 1753)
                {
                    return null;   //Can't represet this date from SQL Server...
                }
                // Local values are shifted to UTC. Unspecified values are only relabelled as UTC,
                // with the clock time unchanged, so a stored value with no kind is taken to be UTC
                // already.
                if (dt.Kind == DateTimeKind.Local)
                {
                    dt = dt.ToUniversalTime();
                }
                else if (dt.Kind == DateTimeKind.Unspecified)
                {
                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                }
                return dt;
            }
            catch(Exception e)
            {
                Logger.Error(LogSource, string.Format("Error when converting \"{0}\" to DateTime: {1}", value, e.Message));
            }
            return null;
        }
        
        //As above, but this function will presume the value is stored locally...
        public static DateTime? GetSQLCompatibleDateTimeLocal(object value)
        {
            // An empty string returns null without logging. In the UTC overload an empty string
            // fails conversion and is logged.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return null;
            try
            {
                DateTime dt = Convert.ToDateTime(value);
                if (dt.Year < 1753)
                {
                    return null;   //Can't represet this date from SQL Server...
                }

                return EnsureLocalTime(dt);
            }
            catch (Exception e)
            {
                Logger.Error(LogSource, string.Format("Error when converting \"{0}\" to DateTime: {1}", value, e.Message));
            }
            return null;
        }

        //Can specify date and time, time will be number of seconds in this day (0 - 86400)...
        public static DateTime? GetSQLCompatibleDateTimeLocal(object date, object time)
        {
            var dt = GetSQLCompatibleDateTimeLocal(date);
            if (dt == null)
                return null;
            // A null time converts to 0. A non-numeric time throws, and it is not caught here.
            int secs = Convert.ToInt32(time);
            // Zero or negative seconds leave the date as it is. For example, 3600 gives 01:00 on
            // that date.
            if (secs > 0)
                dt += new TimeSpan(0, 0, secs);
            return dt;
        }

        public static DateTime? GetSQLCompatibleDateTimeLocalFromFileTime(object time)
        {
            DateTime? dt = null;
            try
            {
                long lDt = Convert.ToInt64(time);
                // FromFileTime returns local time. Negative or out-of-range values throw, are
                // logged as a warning, and give null.
                dt = DateTime.FromFileTime(lDt);
            }
            catch (Exception e)
            {
                Logger.Warn(LogSource, string.Format("Failed to convert filetime \"{0}\": {1}", Convert.ToString(time), e.Message));
            }

            return dt;
        }

        public static DateTime? EnsureLocalTime(DateTime? time)
        {
            if (!time.HasValue || time.Value.Kind == DateTimeKind.Local)
            {
                return time;
            }
            if (time.Value.Kind == DateTimeKind.Unspecified)
            {
                // Unspecified is relabelled as Local, with the clock time unchanged.
                return DateTime.SpecifyKind(time.Value, DateTimeKind.Local);
            }
            if (time.Value.Kind == DateTimeKind.Utc)
            {
                return time.Value.ToLocalTime();
            }
            return time;
        }

        //Parses a date written as day/month/year (e.g. "19/02/01"); two-digit years are taken as 2000 onwards.
        public static DateTime? GetDateTimeFromDDYYMM(string value)
        {
            // value must not be null. Any count of '/' other than two parts' worth returns null.
            var splitDt = value.Split('/');
            if (splitDt.Length != 3)
            {
                return null;
            }
            int day = -1, month = -1, year = -1;

            // All three parts must be integers, or null is returned.
            if (int.TryParse(splitDt[0], out day) && int.TryParse(splitDt[1], out month) && int.TryParse(splitDt[2], out year))
            {
                // Any year below 100 gets 2000 added. For example, "19/02/01" gives 19 February
                // 2001.
                if (year < 100) //Use 2000 as turnover (highly unlikely licences issued prior to then are still valid)
                {
                    year += 2000;
                }
                try
                {
                    return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Local);  //Assume day/month order doesn't depend on locale settings...
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        #region Audio

        private static WaveOutEvent _audioOutputDevice = null;
        private static AudioFileReader _audioFile = null;
        public static void PlayAudioFile(string filename)
        {
            Logger.Info(LogSource, string.Format("Playing audio file \"{0}\"...", filename));
            // A sound already set up is stopped, and its device and reader are disposed. Each call
            // therefore builds a fresh device and reader, which means the null checks below always
            // pass.
            if (_audioOutputDevice != null)
            {
                _audioOutputDevice.Stop();
                DisposeAudio();
            }

            if (_audioOutputDevice == null)
            {
                _audioOutputDevice = new WaveOutEvent();
                // When playback stops, the handler disposes the device and reader, so the next
                // call starts from null.
                _audioOutputDevice.PlaybackStopped += new EventHandler<StoppedEventArgs>(OnPlaybackStopped);
            }
            if (_audioFile == null)
            {
                _audioFile = new AudioFileReader(filename);
                _audioOutputDevice.Init(_audioFile);
            }
            _audioOutputDevice.Play();
        }

        private static void DisposeAudio()
        {
            try
            {
                if (_audioOutputDevice != null)
                {
                    // The handler is detached before Dispose so it does not stay attached to a
                    // disposed device.
                    _audioOutputDevice.PlaybackStopped -= OnPlaybackStopped;
                    _audioOutputDevice.Dispose();
                    _audioOutputDevice = null;
                }
                if (_audioFile != null)
                {
                    _audioFile.Dispose();
                    _audioFile = null;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(LogSource, string.Format("Error occured when disposing audio: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// This runs both when playback ends and after Stop. args.Exception is null when there was
        /// no error.
        /// </summary>
        private static void OnPlaybackStopped(object sender, StoppedEventArgs args)
        {
            Logger.Info(LogSource, string.Format("Stopped playing audio file. Error: \"{0}\".", args.Exception));
            if (sender == _audioOutputDevice)
                DisposeAudio();
        }

        #endregion
    }
}
