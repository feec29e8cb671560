/*
 * Speaks messages through a single shared map app that is created on the first non-empty message
 * and shut down by ClearUp.
 */
using System;
using System.Xml.Serialization;
using Cydelio;

namespace Dalvaria.Mapping
{
    public static class TextToSpeech
    {
        private static readonly string LogSource = "TextToSpeech";
        private static mvMapApp _mapApp = null;
        public static void Speak(string msg)
        {
            // Null or empty messages return before any map app is created.
            if (string.IsNullOrEmpty(msg)) return;
            if (_mapApp == null)
            {
                GenLib.Utils.Log.Add("Init mvMapApp...", LogSource);
                _mapApp = new mvMapApp();
                _mapApp.InitLocal();
            }
            GenLib.Utils.Log.Add(String.Format("Speaking: \"{0}\"", msg), LogSource);
            _mapApp.Speak(msg);
        }
        public static void ClearUp()
        {
            GenLib.Utils.Log.Add("Clear up...", LogSource);
            // Does nothing if no message was ever spoken; otherwise it uninitialises, shuts down
            // and disposes, in that order, and the next message starts a new map app.
            if (_mapApp != null)
            {
                GenLib.Utils.Log.Add("**** CALLING _mapApp.UnInitLocal()", LogSource);
                _mapApp.UnInitLocal();
                GenLib.Utils.Log.Add("**** CALLING _mapApp.Shutdown()", LogSource);
                _mapApp.Shutdown();
                GenLib.Utils.Log.Add("**** CALLING _mapApp.Dispose()", LogSource);
                _mapApp.Dispose();
                _mapApp = null;
            }
        }
    }
}
