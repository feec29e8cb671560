/*
 * The Mapping control on the Cydelio engine stand-in's fixture map (stubs/CydelioEngine/MapData,
 * the suburb Fairview NSW), in a shown form on the test's thread, with a message pump.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cydelio;
using Dalvaria.Mapping;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

sealed class MapSite : IDisposable
{
    public static readonly string Root = FindRoot();
    public static string DataPath { get { return Path.Combine(Root, "AU", "Data") + "\\"; } }

    public readonly Form Form = new Form { ClientSize = new Size(400, 300) };
    public readonly Mapping Map;

    public MapSite(string root = null)
    {
        TakeWindowsFormsContext();
        Mapping.MapDataFolder = root ?? Root;
        Map = new Mapping { Dock = DockStyle.Fill, Smooth = false };
        Form.Controls.Add(Map);
        Form.Show();
        Pump(100);
    }

    static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "CydelioEngine", "MapData")))
            dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "stubs", "CydelioEngine", "MapData");
    }

    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext keeps the first thread's control; each test
    /// posts to its own thread.
    /// </summary>
    public static void TakeWindowsFormsContext()
    {
        var control = new Control();
        IntPtr handle = control.Handle;
        typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, control);
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    public static bool Pump(int ms, Func<bool> until = null)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            if (until != null && until())
                return true;
            Thread.Sleep(10);
        }
        return until == null || until();
    }

    /// <summary>An engine application on the fixture data, as the control sets it up.</summary>
    public static mvMapApp App()
    {
        var app = new mvMapApp();
        app.SetIniValue("Mapping", "DataPath", DataPath);
        app.InitLocal();
        return app;
    }

    public Bitmap Paint(IRenderable r)
    {
        var bmp = new Bitmap(Map.ClientSize.Width, Map.ClientSize.Height);
        using (Graphics g = Graphics.FromImage(bmp))
            r.Draw(new PaintEventArgs(g, new Rectangle(Point.Empty, bmp.Size)));
        return bmp;
    }

    public void Dispose()
    {
        Form.Close();
        Form.Dispose();
    }
}
