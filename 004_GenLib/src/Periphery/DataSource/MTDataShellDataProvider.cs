/*
 * Data provider over the MTData box: the bytes of the box's serial pass-through (COM B1) go to
 * AppendData, so a scale or GenV sensor reads them as from a serial port, and its four digital
 * inputs are reported as pins 1 to 4 turning on and off. It follows the shell wrapper: Connected
 * while the wrapper is, subscribed to the wrapper's current ShellAPI.
 */
using System;
using System.Collections.Generic;
using GenLib.MTData;
using GenLib.Utils;

namespace GenLib.Periphery.DataSource
{
    public class MTDataShellDataProvider : DataProvider
    {
        readonly MTDataShellWrapper m_shell;
        global::MTData.Transport.PC.Shell.API.ShellAPI m_api;
        bool[] m_inputs = new bool[4];
        bool m_wanted;

        public MTDataShellDataProvider(MTDataShellWrapper shell)
        {
            m_shell = shell ?? throw new ArgumentNullException("shell");
            Name = "MTDataShell";
            m_shell.StatusChanged += Shell_StatusChanged;
        }

        void Shell_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!m_wanted) return;
            if (e.NewStatus == PeripheryDeviceStatus.Connected) Hook();
            else if (e.NewStatus == PeripheryDeviceStatus.Disconnected || e.NewStatus == PeripheryDeviceStatus.ErrorOccured)
            {
                Unhook();
                Status = e.NewStatus;
            }
        }

        void Hook()
        {
            var api = m_shell.ShellApi;
            if (api != m_api)
            {
                Unhook();
                m_api = api;
                if (api != null)
                {
                    api.SerialDataComB1Received += Api_SerialDataComB1Received;
                    api.InputStatusChanged += Api_InputStatusChanged;
                }
            }
            if (api != null) Status = PeripheryDeviceStatus.Connected;
        }

        void Unhook()
        {
            if (m_api == null) return;
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(m_api, this);
            m_api = null;
        }

        void Api_SerialDataComB1Received(object sender, byte[] data)
        {
            AppendData(data, data.Length);
        }

        void Api_InputStatusChanged(object sender, bool input1, bool input2, bool input3, bool input4)
        {
            bool[] now = { input1, input2, input3, input4 };
            var on = new List<int>();
            var off = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                if (now[i] == m_inputs[i]) continue;
                (now[i] ? on : off).Add(i + 1);
            }
            m_inputs = now;
            if (on.Count + off.Count > 0) OnInputStatusChanged(on, off);
        }

        /// <summary>
        /// The link itself is opened by the wrapper (PeripheryManager.ConnectAll).
        /// </summary>
        public override void Connect()
        {
            m_wanted = true;
            // The wrapper drops every handler when it is disposed (DisconnectAll): subscribe again.
            m_shell.StatusChanged -= Shell_StatusChanged;
            m_shell.StatusChanged += Shell_StatusChanged;
            if (m_shell.Status == PeripheryDeviceStatus.Connected) Hook();
            else Status = PeripheryDeviceStatus.Connecting;
        }

        public override void Disconnect()
        {
            m_wanted = false;
            Unhook();
            Status = PeripheryDeviceStatus.Disconnected;
        }

        public override bool IsStillConnected()
        {
            return m_shell.Status == PeripheryDeviceStatus.Connected;
        }

        public override string Send(byte[] data)
        {
            base.Send(data);
            return "Sending is not supported through the MTData shell.";
        }

        protected override void Dispose(bool explicitly)
        {
            m_shell.StatusChanged -= Shell_StatusChanged;
            Unhook();
            base.Dispose(explicitly);
        }
    }
}
