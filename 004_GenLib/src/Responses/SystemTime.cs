/*
 * Mirrors the Win32 SYSTEMTIME layout of eight 16-bit fields; structs default to sequential
 * layout, so the field order must stay as it is.
 */
using System;

namespace GenLib.Responses
{
    public struct SYSTEMTIME
    {
        public Int16 wYear;
        public Int16 wMonth;
        public Int16 wDayOfWeek;
        public Int16 wDay;
        public Int16 wHour;
        public Int16 wMinute;
        public Int16 wSecond;
        public Int16 wMilliseconds;
    }
}
