/*
 * A Windows Forms map control wraps the Cydelio mapping library. On construction it picks a
 * map-data folder whose version best matches the library, sets the data, font and speech paths and
 * a licence key, then builds a map renderer, a navigator, an address finder and overlay renderers.
 * Mouse drag, the wheel, Pan, PanTo and ZoomLevel all change one shared Viewport, optionally
 * through short animations that share a single busy flag. Navigator events drive the GPS arrow,
 * auto-follow of the calibrated GPS position, the turn arrows and spoken prompts, with a
 * timer-driven queue for deferred speech. OnPaint draws the map, a caption, each registered
 * renderer and finally PostPaint, or shows the recorded init error instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Cydelio;
using GenLib.Utils;

namespace Dalvaria.Mapping
{
    /// <summary>
    /// Each instance owns one mvMapApp and everything built from it, and releases them in Dispose.
    /// Init problems are recorded instead of thrown, so a control whose Initialized is false still
    /// exists and paints its error text.
    /// </summary>
    public class Mapping : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Used by Pan to choose which viewport edge midpoint gives the pan vector. The edges are
        /// screen edges of the current viewport, not compass directions.
        /// </summary>
        public enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Tag passed to every Logger and Log call from this control.
        /// </summary>
        private static readonly string LogSource = "Mapping";

        /// <summary>
        /// The map-data root: the appSettings value "MapDataFolder" of the program's config file,
        /// or C:\MapData\. A host may set it before creating the control.
        /// </summary>
        public static string MapDataFolder { get; set; } = System.Configuration.ConfigurationManager.AppSettings["MapDataFolder"] ?? @"C:\MapData\";
        /// <summary>
        /// Folder inside the data root. FindMapData skips it when scanning for regional data, and
        /// InitMap looks there first for fonts and speech data.
        /// </summary>
        public static string MapDataSharedFolder { get { return Path.Combine(MapDataFolder, "Shared"); } }
        /// <summary>
        /// Sibling of the root with "_Shared" appended after trailing separators are removed. For
        /// example, C:\MapData\ gives C:\MapData_Shared. InitMap tries it third for fonts and
        /// speech.
        /// </summary>
        public static string MapDataSharedFolderFallback { get { return MapDataFolder.TrimEnd('\\', '/') + "_Shared"; } }
        public static readonly string MapDataFontFolderName = "fonts";
        public static readonly string MapDataSpeechFolderName = "Speech.Win32";
        /// <summary>
        /// Static, so it counts OnPaint calls across all instances together. It is only incremented
        /// in OnPaint and only read by PrintStatis.
        /// </summary>
        public static long StatisOnPaint = 0;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Assigned only through SetInitError, which keeps the first error reported, so this holds
        /// the earliest problem found during InitMap.
        /// </summary>
        MapInitError m_initError;
        string m_initErrorMessage = string.Empty;
        /// <summary>
        /// Overlays painted in list order after the map in OnPaint. InitMap adds three of them, and
        /// hosts can add more through the Renderers property because the live list is returned.
        /// </summary>
        List<IRenderable> m_renderers = new List<IRenderable>();

        mvMapApp m_mapApp;
        Viewport m_viewport;
        MapRenderer m_mapRenderer;
        GpsArrowRenderer m_gpsArrowRenderer;
        UI.Button m_destButton = new UI.Button();
        UI.Button m_gpsLocButton = new UI.Button();

        /// <summary>
        /// Shared by ZoomLevel, Pan and PanTo. While one smooth animation runs, any further smooth
        /// zoom or pan request is dropped rather than queued. The flag is cleared only by the
        /// animation's Completed handler.
        /// </summary>
        bool m_isAnimating;
        MapDataInfo m_mapDataInfo;
        mvLatLongPos m_initCenter;
        /// <summary>
        /// Starting zoom for the viewport. ZoomIn divides the level by 1.5 and ZoomOut multiplies
        /// it, so a smaller value means a closer view.
        /// </summary>
        double m_iniZoomLevel = 3;
        bool m_enableMouseZooming = true;

        /// <summary>
        /// Allow user to pan the control by mouse drag.
        /// </summary>
        bool m_enableMousePanning = true;
        /// <summary>
        /// Mouse button to pan the display.
        /// </summary>
        MouseButtons m_mouseButtonToPan = MouseButtons.Left;
        /// <summary>
        /// Mouse down point during drag action.
        /// </summary>
        System.Drawing.Point m_origPos = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Whether rotation is locked, usually locked when we are followin location.
        /// </summary>
        bool m_rotationLocked = false;

        /// <summary>
        /// smooth moving when pan or zoom i.e. use Animation class.
        /// </summary>
        bool m_smooth = true;

        /// <summary>
        /// Used for checking if we need to fire ViewportChanged event from within OnPaint handler.
        /// </summary>
        volatile bool m_viewportChangedFlag = false;

        /// <summary>
        /// Current skin file, day or night.
        /// </summary>
        string m_skin = DaySkinFilename;
        /// <summary>
        /// The day and night names are compared and swapped by NightMode. The custom skin name is
        /// always passed alongside the chosen one.
        /// </summary>
        static string DaySkinFilename = "SkinDay.ini";
        static string NightSkinFilename = "SkinNight.ini";
        static string CustomeSkinFilename = "SkinCustom.ini";

        List<PlaceMark> m_placemarks = new List<PlaceMark>();

        bool m_isDragging = false;
        /// <summary>
        /// Snapshot of the viewport taken at mouse down. Drag offsets are converted through this
        /// fixed copy, so moving the live viewport during the drag does not feed back into the
        /// calculation. It is never reset after the drag, so later ZoomIn and ZoomOut calls keep
        /// its zoom in step.
        /// </summary>
        Viewport m_origViewport = null;
        PlaceMarkRenderer m_placeMarkRenderer;

        bool m_autoFollowGpsPos = true;
        Timer m_followGpsTimer;
        /// <summary>
        /// Follow thresholds used by FollowGpsPos. The first is in pixels along either axis; the
        /// next is in degrees of rotation.
        /// </summary>
        int m_followGpsMoveThreshold = 10;
        int m_followGpsRotateThreshold = 15;

        AddressFinder m_addrFinder;
        Navigator m_nav;
        /// <summary>
        /// Used to check if need to speak new turn.
        /// </summary>
        Cydelio.mvTurn m_spokenTurnArrow = new Cydelio.mvTurn();
        /// <summary>
        /// Small turn arrow kept in m_renderers and shown on each progress update. m_nextTurnArrow
        /// below is the large sign that SpeakAndShowNextTurn animates.
        /// </summary>
        UI.TurnArrowRenderer m_turnArrow = null;
        PlaceMark m_turnPlaceMark = null;

        Stopwatch m_stopWatch = new Stopwatch();
        /// <summary>
        /// Messages waiting because the library was busy speaking. m_speakQueueTimer drains them
        /// one per tick, and a text already in the queue is not added twice.
        /// </summary>
        Queue<string> m_speakMessages = new Queue<string>();
        Timer m_speakQueueTimer;
        bool m_navigationVoiceEnabled = true;
        UI.TurnArrowRenderer m_nextTurnArrow;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="autoDownloadData">If ture then when we detect out-dated map data we'll start download automatically.</param>
        public Mapping(bool autoDownloadData)
        {
            // Every paint redraws the whole map and all overlays, so double buffering keeps
            // repaints from flickering.
            DoubleBuffered = true;

            // Initial centre as latitude and longitude in degrees, used with m_iniZoomLevel and a
            // north direction of 0.
            m_initCenter = new mvLatLongPos();
            m_initCenter.nLat = -33.8553;
            m_initCenter.nLong = 151.2107;

            // The viewport must exist before InitializeComponent. Setting Size there raises
            // OnSizeChanged, which writes m_viewport.Size without a null check.
            m_viewport = new Viewport(this.ClientSize, m_initCenter, m_iniZoomLevel, 0.0f);
            m_viewport.Changed += new EventHandler(m_viewport_Changed);

            InitializeComponent();

            // Runs after the designer setup. In design mode InitMap returns at once, leaving the
            // map objects null, which is why OnLoad and OnPaint test DesignMode.
            InitMap(autoDownloadData);
        }

        /// <summary>
        /// Parameterless form for the designer; automatic data download stays off.
        /// </summary>
        public Mapping() : this(false)
        {
        }

        public bool Initialized
        {
            // True only while no error has been recorded. InitMap keeps building its objects after
            // an error, so a false value here does not mean those fields are null.
            get { return m_initError == MapInitError.None; }
        }

        public MapInitError InitError
        {
            get { return m_initError; }
        }

        public string InitErrorMessage
        {
            get { return m_initErrorMessage; }
        }

        /// <summary>
        /// Raised when the map renderer reports that its own init is done. The handler below first
        /// moves the call to the UI thread with BeginInvoke.
        /// </summary>
        public event EventHandler InitCompleted;

        /// <summary>
        /// Renderables.
        /// </summary>
        public List<IRenderable> Renderers
        {
            get { return m_renderers; }
        }

        void m_viewport_Changed(object sender, EventArgs e)
        {
            OnViewportChanged();
        }

        /// <summary>
        /// mvMapApp
        /// </summary>
        public mvMapApp MapApp
        {
            get { return m_mapApp; }
        }

        /// <summary>
        /// Viewport of the map control.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        public Viewport Viewport
        {
            get { return m_viewport; }
        }

        /// <summary>
        /// In design mode m_nextTurnArrow is never created, so turn arrow settings are applied only
        /// at run time and only when init succeeded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DesignMode)
            {
                return;
            }
            if (m_initError == MapInitError.None)
            {
                UpdateTurnArrowSettings();
            }
        }

        /// <summary>
        /// The first error wins and later calls are ignored. For example, if the Data folder is
        /// missing and then the country has no key, InitError stays InvalidMapData with the Data
        /// folder message.
        /// </summary>
        void SetInitError(MapInitError error, string msg)
        {
            if (m_initError != MapInitError.None)
            {
                return;
            }
            m_initError = error;
            m_initErrorMessage = msg;
            Logger.Error(LogSource, string.Format("Map init error: {0}", msg));
        }

        /// <summary>
        /// Each subfolder of the root is a candidate, described by its Version.xml.txt. An exact
        /// version match is preferred, then the highest older version, then the lowest newer one.
        /// With dllVer 50 and folders at 45, 48, 52 and 55, it returns 48. With no subfolders it
        /// returns null.
        /// </summary>
        MapDataInfo FindMapData(int dllVer, bool autoDownload)
        {
            // On error we return nothing.
            MapDataInfo ret = null;
            MapDataInfo exactMatched = null;
            MapDataInfo closestOlder = null;
            MapDataInfo closestNewer = null;

            // When this root is missing, the search moves to its parent (C:\ by default) and looks
            // for sibling folders named like it (MapData*), which also picks up the MapData_Shared
            // fallback folder.
            string root = MapDataFolder;
            string search = "*";
            if (!Directory.Exists(root))
            {
                Logger.Warn(LogSource, string.Format("Map root folder \"{0}\" doesn't exist.", root));
                // For example, the root C:\MapData\ becomes the pattern "MapData*" searched under
                // C:\.
                search = Path.GetFileName(root.TrimEnd('\\', '/')) + "*";
                root = Path.GetDirectoryName(root.TrimEnd('\\', '/')) ?? root;
                Logger.Warn(LogSource, string.Format(@"Trying ""{0}""...", root + search));
            }

            // If the fallback parent folder is also missing, this throws, and the exception leaves
            // the constructor.
            string[] dirs = Directory.GetDirectories(root, search);

            foreach (string dir in dirs)
            {
                // The comparison is exact apart from letter case. Directory.GetDirectories returns
                // the path as root plus name, so this skip only happens when the root is
                // MapDataFolder itself.
                if (MapDataSharedFolder.Equals(dir, StringComparison.OrdinalIgnoreCase))
                {
                    // This is the map data shared folder. All the other maps stuff (such as skin and speech data) are stored there.
                    continue;
                }

                Logger.Info(LogSource, $"Finding map data in \"{dir}\" ...");

                string versionfilename = Path.Combine(dir, "Version.xml.txt");
                MapDataInfo newVer;
                if (!File.Exists(versionfilename))
                {
                    // MapUpdater will make this file, but Mapping.dll (with older version) will write this file when first run.
                    newVer = new MapDataInfo();
                    // A folder without a version file gets a default one written into it, so
                    // scanning the data has the side effect of creating files.
                    newVer.SaveToFile(versionfilename);
                }
                else
                {
                    newVer = MapDataInfo.FromFile(versionfilename);
                }

                // The stored path is replaced with the folder actually scanned, so moved folders
                // still resolve to where they are now.
                newVer.DataPath = dir;

                int newVerInt = newVer.Version;

                // The Version read here drives all three candidate slots. Equal versions in
                // several folders leave the last one scanned as the exact match.
                if (newVerInt == dllVer)
                {
                    exactMatched = newVer;
                    Logger.Info(LogSource, $"Found matched version ({newVer})");
                }
                else
                {
                    Logger.Info(LogSource, $"Different version ({newVer})");

                    // Not exact match but maybe we could still use it as it's not too different.
                    if (newVerInt < dllVer)
                    {
                        // Find the smallest one which doesn't need an upgrade!
                        if (closestOlder == null || (newVerInt > closestOlder.Version))
                        {
                            closestOlder = newVer;
                        }
                    }
                    else
                    {
                        // Find the smallest one which only needs less upgrade!
                        if (closestNewer == null || (newVerInt < closestNewer.Version))
                        {
                            closestNewer = newVer;
                        }
                    }
                }
            }

            Logger.Info(LogSource, $"Exact matched: {(exactMatched == null ? "N/A" : exactMatched.ToString())}");
            Logger.Info(LogSource, $"Closest older: {(closestOlder == null ? "N/A" : closestOlder.ToString())}");
            Logger.Info(LogSource, $"Closest newer: {(closestNewer == null ? "N/A" : closestNewer.ToString())}");

            if (exactMatched != null)
            {
                ret = exactMatched;
            }
            else
            {
                // An older data set is preferred over a newer one when there is no exact match.
                ret = closestOlder != null ? closestOlder : closestNewer;
                Logger.Warn(LogSource, $"Couldn't find map version {dllVer}, the best we have is {(ret == null ? "N/A" : ret.ToString())}");

                if (autoDownload)
                {
                    Logger.Warn(LogSource, $"Launching RMSMapUpdater to download map data.");
                    // The updater process is only started, not awaited. This call still returns
                    // the best candidate found now, and the current session runs on it.
                    try
                    {
                        // MapUpdater will look for mapping.dll's version as target version, so the data we got is surely match version.

                        System.Diagnostics.Process p = System.Diagnostics.Process.Start("RMSMapUpdater.exe", "hidden");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogSource, $"Error when launching RMSMapUpdater: {ex.Message}");
                    }
                }
                else
                {
                    Logger.Warn(LogSource, $"Auto download is off.");
                }
            }

            return ret;
        }

        /// <summary>
        /// Paths and the licence key are written before InitLocal so the library starts with them.
        /// Errors are recorded instead of stopping the method, so the renderer, navigator and
        /// overlays are created in every non-design case.
        /// </summary>
        void InitMap(bool autoDownload)
        {
            if (DesignMode)
            {
                return;
            }

            // Create a mvMapApp, which is used to deal with the mapping library.
            m_mapApp = new mvMapApp();

            // The library version is the target that FindMapData matches against each folder's
            // Version.
            int dllver = m_mapApp.GetVersion();
            Log.Add(string.Format("CydeLio DLL version: {0}", dllver), LogSource);

            m_mapDataInfo = FindMapData(dllver, autoDownload);
            Logger.Info(LogSource, $"Final map version: {(m_mapDataInfo == null ? "N/A" : m_mapDataInfo.ToString())}");

            // A null result from FindMapData leads to InvalidMapData, but InitLocal and the rest
            // of the setup still run.
            string mapDataFolder = m_mapDataInfo == null ? null : m_mapDataInfo.DataPath;

            if (string.IsNullOrEmpty(mapDataFolder))
            {
                SetInitError(MapInitError.InvalidMapData, $"Unable to find MapData folder that's compatible to version {dllver}.");
            }
            else
            {
                // Get a path where map data are saved.
                string dataPath = string.Empty;
                // Only the first folder whose name starts with "Data" is used. Any others are
                // ignored.
                string[] dataDirs = Directory.GetDirectories(mapDataFolder, "Data*");
                if (dataDirs.Length > 0)
                {
                    dataPath = dataDirs[0];
                }
                else
                {
                    SetInitError(MapInitError.InvalidMapData, $"Map data folder not found in: \"{mapDataFolder}\"");
                }

                string sharedFolder = MapDataSharedFolder;

                // Map data fonts folder.
                string fontPath = Path.Combine(sharedFolder, MapDataFontFolderName);
                // Fonts are looked for in three places in order: the Shared folder, then the
                // regional folder, then the _Shared sibling.
                if (!Directory.Exists(fontPath))
                {
                    // Old data doesn't have the Shared folder, so let's take a look in regional dir:
                    fontPath = Path.Combine(mapDataFolder, MapDataFontFolderName);
                    if (!Directory.Exists(fontPath))
                    {
                        // Some areas (like PH) doesn't have the Shared folder but uses _Shared alias.
                        fontPath = Path.Combine(MapDataSharedFolderFallback, MapDataFontFolderName);
                    }
                }

                // Still not found? error.
                if (!Directory.Exists(fontPath))
                {
                    // When all three places fail, the message names the regional location rather
                    // than the last one tried.
                    fontPath = Path.Combine(mapDataFolder, MapDataFontFolderName);
                    SetInitError(MapInitError.InvalidMapData, $"Map data folder not found: \"{fontPath}\"");
                }

                // Speech data path.
                string speechPath = Path.Combine(sharedFolder, MapDataSpeechFolderName);
                // Speech data uses the same three-place search as fonts. Here, though, the error
                // message reports the last path tried.
                if (!Directory.Exists(speechPath))
                {
                    // If Shared folder doesn't exist we check regional dir:
                    speechPath = Path.Combine(mapDataFolder, MapDataSpeechFolderName);
                    if (!Directory.Exists(speechPath))
                    {
                        // Some areas (like PH) doesn't have the Shared folder but uses _Shared alias.
                        speechPath = Path.Combine(MapDataSharedFolderFallback, MapDataSpeechFolderName);
                    }
                }

                // Check speech path.
                if (!Directory.Exists(speechPath))
                {
                    // Recorded only if nothing earlier failed, because SetInitError keeps the
                    // first error.
                    SetInitError(MapInitError.InvalidMapData, $"Map data folder not found: \"{speechPath}\"");
                }

                // Add a trailing slash.
                dataPath += @"\";
                fontPath += @"\";
                speechPath += @"\";

                // A trailing backslash was added to each path first. With no Data folder found,
                // DataPath becomes a lone backslash, but InvalidMapData is already recorded by
                // then.
                m_mapApp.SetIniValue("Mapping", "DataPath", dataPath);
                m_mapApp.SetIniValue("Mapping", "FontPath", fontPath);
                m_mapApp.SetIniValue("Mapping", "Skin", "SkinDay.ini");
                m_mapApp.SetIniValue("Mapping", "SkinCustom", "SkinCustom.ini");
                m_mapApp.SetIniValue("Speech", "SpeechPath", speechPath);

                Logger.Info(LogSource, $"Setting DataPath=\"{dataPath}\"");
                Logger.Info(LogSource, $"Setting FontPath=\"{fontPath}\"");
                Logger.Info(LogSource, $"Setting SpeechPath=\"{speechPath}\"");

                // The data set's Country picks the licence key, compared without regard to case.
                // Only AU and NZ have keys, and any other country records InvalidKey.
                // m_mapDataInfo is non-null here because its DataPath was non-empty.
                if (m_mapDataInfo.Country.Equals("AU", StringComparison.OrdinalIgnoreCase))
                {
                    m_mapApp.SetKey("YOUR_KEY_USER", "YOUR_AU_KEY", 0);
                    Logger.Info(LogSource, "Using AU key.");
                }
                else if (m_mapDataInfo.Country.Equals("NZ", StringComparison.OrdinalIgnoreCase))
                {
                    m_mapApp.SetKey("YOUR_KEY_USER", "YOUR_NZ_KEY", 0);
                    Logger.Info(LogSource, "Using NZ key.");
                }
                else
                {
                    SetInitError(MapInitError.InvalidKey, $"Unable to find a key for country \"{m_mapDataInfo.Country}\".");
                }
            } // if found download mapdata

            // Notify mvMapApp that we are about to init local (instead of remote).
            m_mapApp.InitLocal();

            // Check for error when init.
            if (m_mapApp.IsConnectedLocal() == mvConnectStatus.mvCONNECT_INVALID_KEY)
            {
                // The connection status is checked after InitLocal. An invalid key is only
                // recorded if no earlier error exists.
                SetInitError(MapInitError.InvalidKey, "CydeLio init failed: Invalid Key.");
            }

            // Create address finder.
            m_addrFinder = new AddressFinder(m_mapApp);
            // The address finder and navigator are built on the same mvMapApp. Dispose releases
            // them before shutting that app down.
            Log.Add("Address Finder inited.", LogSource);

            // Create map.
            mvMap map = m_mapApp.AllocateMap();
            // One map is allocated per control and shared by the map renderer and both turn arrow
            // renderers.
            map.SetDoubleBuffer(true);
            map.Set3D(true);

            // Create map rendererer. 
            m_mapRenderer = new MapRenderer(map, m_viewport);
            // The renderer may raise these events off the UI thread, so both handlers marshal back
            // with BeginInvoke when needed.
            m_mapRenderer.Invalidated += new EventHandler(m_mapRenderer_Updated);
            m_mapRenderer.InitCompleted += new EventHandler(m_mapRenderer_InitCompleted);
            Log.Add("Map renderer inited.", LogSource);

            // Create navigator
            m_nav = new Navigator(m_mapApp);
            // These navigator events drive route redraws, turn arrows, speech and GPS following,
            // all handled further below.
            m_nav.RouteReady += new EventHandler(m_nav_RouteReady);
            m_nav.DestinationReached += new EventHandler(m_nav_DestinationReached);
            m_nav.ProgressUpdated += new EventHandler(m_nav_ProgressUpdated);
            m_nav.RouteCancelled += new EventHandler(m_nav_RouteCancelled);
            m_nav.GpsPosChanged += new EventHandler(m_nav_GpsPosChanged);
            m_nav.GpsPosCalibratedChanged += new EventHandler(m_nav_GpsPosCalibratedChanged);
            Log.Add("Map Navigator inited.", LogSource);

            // The renderer holds the same m_placemarks list that PlaceMarks returns, so edits made
            // through that property show on the next paint.
            m_placeMarkRenderer = new PlaceMarkRenderer(this, m_placemarks);

            // The large next-turn sign is not added to m_renderers. SpeakAndShowNextTurn controls
            // its position and visibility.
            m_nextTurnArrow = new UI.TurnArrowRenderer(map);

            // the one attached to mouse position.
            m_turnArrow = new UI.TurnArrowRenderer(map);
            m_turnPlaceMark = new PlaceMark();
            m_turnPlaceMark.Icon = Dalvaria.Mapping.Properties.Resources.PlaceMarker;
            // The icon's anchor is its bottom-centre, so the marker's tip sits on the location.
            // The shadow is anchored 9 px in from its left, at its bottom.
            m_turnPlaceMark.IconOffset = new Point(m_turnPlaceMark.Icon.Width / 2, m_turnPlaceMark.Icon.Height);
            m_turnPlaceMark.ShadowIcon = Dalvaria.Mapping.Properties.Resources.shadow;
            m_turnPlaceMark.ShadowOffset = new Point(9, m_turnPlaceMark.ShadowIcon.Height);

            m_destButton.Frame.HasShadow = false;
            m_destButton.Frame.OutlineWidth = 0;
            m_destButton.Frame.GradientFill = true;
            m_destButton.Frame.CornerRad = 0;
            // Width here is the designer size. OnSizeChanged stretches the button to the real
            // width later.
            m_destButton.Frame.Size = new Size(Width, 40);
            m_destButton.Frame.FillColor = Color.FromArgb(200, Color.White);
            m_destButton.Frame.FillColor2 = Color.FromArgb(200, Color.LightGray);
            m_destButton.Frame.Padding = new UI.Padding(10, 10, 12, 5);
            m_destButton.Text = "Destination not specified.";
            m_destButton.Font = new Font("Arial", 13, FontStyle.Bold);

            m_gpsLocButton.Frame.HasShadow = false;
            m_gpsLocButton.Frame.OutlineWidth = 0;
            m_gpsLocButton.Frame.FillColor = Color.Yellow;
            m_gpsLocButton.Text = "Locating your current position...";

            // Renderers paint in the order added: GPS arrow first, then placemarks, then the small
            // turn arrow on top.
            m_gpsArrowRenderer = new GpsArrowRenderer(this);

            m_renderers.Add(m_gpsArrowRenderer);
            m_renderers.Add(m_placeMarkRenderer);
            m_renderers.Add(m_turnArrow);

            // When AutoFollowGpsPos is on, we need a timer to keep refresh
            m_followGpsTimer = new System.Windows.Forms.Timer();
            m_followGpsTimer.Interval = 1 * 1000; // 1000 ms
            m_followGpsTimer.Tick += new EventHandler(m_followGpsTimer_Tick);
            m_followGpsTimer.Enabled = true;

            Logger.Info(LogSource, $"Map init done. Error:{m_initErrorMessage}");

        }


        /// <summary>
        /// Writes render and paint counters to the console for profiling.
        /// </summary>
        public static void PrintStatis()
        {
            Console.WriteLine(" MapRenderer.Statis=\n{0}", MapRenderer.Statis);
            Console.WriteLine(" Mapping.StatisOnPaint={0}", StatisOnPaint);
        }

        /// <summary>
        /// The address finder and navigator are disposed before mvMapApp is uninitialised, shut
        /// down and disposed, since both were built on it. Each step is logged so shutdown hangs
        /// can be traced.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Log.Add("Disposing...", LogSource);

            if (disposing && (components != null))
            {
                Log.Add("Disposing components...", LogSource);
                components.Dispose();
            }

            if (disposing && m_addrFinder != null)
            {
                Log.Add("Disposing m_addrFinder...", LogSource);
                m_addrFinder.Dispose();
                m_addrFinder = null;
            }

            if (disposing && m_nav != null)
            {
                Log.Add("Disposing m_nav...", LogSource);
                m_nav.Dispose();
                m_nav = null;
            }

            if (disposing && m_mapApp != null)
            {
                Log.Add("**** CALLING m_mapApp.UnInitLocal()", LogSource);
                m_mapApp.UnInitLocal();
                Log.Add("**** CALLING m_mapApp.Shutdown()", LogSource);
                m_mapApp.Shutdown();
                Log.Add("**** CALLING m_mapApp.Dispose()", LogSource);
                m_mapApp.Dispose();
            }

            if (disposing && m_speakQueueTimer != null)
            {
                m_speakQueueTimer.Dispose();
            }

            base.Dispose(disposing);

            Log.Add("Disposed", LogSource);
        }

        /// <summary>
        /// The arrow shows only while the navigator has a raw GPS fix. The control repaints in
        /// either case so a lost fix hides the arrow.
        /// </summary>
        void m_nav_GpsPosChanged(object sender, EventArgs e)
        {
            if (m_nav.GpsPos.HasValue)
            {
                m_gpsArrowRenderer.GpsPos = m_nav.GpsPos.Value;
                m_gpsArrowRenderer.Visible = true;
            }
            else
            {
                m_gpsArrowRenderer.Visible = false;
            }

            this.Invalidate();
        }

        /// <summary>
        /// The calibrated position always updates the arrow. In follow mode it also moves or
        /// rotates the viewport; otherwise only a repaint is needed.
        /// </summary>
        void m_nav_GpsPosCalibratedChanged(object sender, EventArgs e)
        {
            m_gpsArrowRenderer.CalibratedPos = m_nav.GpsPosCalibrated;
            if (m_autoFollowGpsPos)
            {
                FollowGpsPosCalibrated();
            }
            else
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// Runs on each route progress update. With no next turn both turn visuals are hidden.
        /// Otherwise the small arrow and placemark follow the turn, and the big sign and voice fire
        /// once per turn point when CanSpeakTurnArrow allows.
        /// </summary>
        void m_nav_ProgressUpdated(object sender, EventArgs e)
        {
            Navigator nav = sender as Navigator;
            if (nav == null)
            {
                return;
            }

            Cydelio.mvTurn? nextTurn = nav.NextTurn;
            if (nextTurn == null || !nextTurn.HasValue)
            {
                HideTurnArrow();
            }
            else
            {
                mvRouteProgress prog = nav.GetRouteProgress();

                ShowTurnArrow(nextTurn.Value);
                ShowTurnPlaceMark(nextTurn.Value);

                if (CanSpeakTurnArrow(nextTurn))
                {
                    // Comparing turn points stops repeated updates for the same turn from speaking
                    // again. For example, updates at 210 m and 150 m for one turn announce only at
                    // 210 m.
                    if (m_spokenTurnArrow.oPt != nextTurn.Value.oPt)
                    {
                        m_spokenTurnArrow = nextTurn.Value;
                        SpeakAndShowNextTurn();  // Play the sound and the big next turn sign.
                    }
                }
            }
        }

        /// <summary>
        /// Speak with one argument clears any queued messages, so this announcement is not delayed
        /// behind them.
        /// </summary>
        void m_nav_DestinationReached(object sender, EventArgs e)
        {
            m_nextTurnArrow.Visible = false;
            m_turnArrow.Visible = false;

            Speak("You have reached your destination.");
        }

        void m_nav_RouteReady(object sender, EventArgs e)
        {
            m_mapRenderer.RedrawMap();
        }

        void m_nav_RouteCancelled(object sender, EventArgs e)
        {
            m_nextTurnArrow.Visible = false;
            m_turnArrow.Visible = false;
            Redraw();
        }

        /// <summary>
        /// Re-posts itself to the UI thread so InitCompleted subscribers always run there.
        /// </summary>
        void m_mapRenderer_InitCompleted(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(m_mapRenderer_InitCompleted), new object[] { sender, e } );
                return;
            }

            if (InitCompleted != null)
            {
                InitCompleted(this, e);
            }
        }

        /// <summary>
        /// Invalidate is queued onto the UI thread when the renderer signals from another thread.
        /// </summary>
        void m_mapRenderer_Updated(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)this.Invalidate);
            }
            else
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// This also runs during InitializeComponent, before InitMap, which is why the arrows and
        /// buttons are null-checked. Only m_viewport is guaranteed to exist here.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (m_turnArrow != null)
            {
                m_turnArrow.Location = new Point(10, 10);
            }

            if (m_nextTurnArrow != null)
            {
                // The big sign is centred horizontally. For example, a client width of 800 and a
                // sign width of 300 place it at x = 250.
                m_nextTurnArrow.Location = new Point((this.ClientSize.Width - m_nextTurnArrow.Size.Width) / 2, 20);
            }

            // Resizing the viewport keeps pixel-to-lat/long conversions in step with the visible
            // area.
            m_viewport.Size = this.ClientSize;
            ViewportChangedFlag = true;

            if (m_destButton != null)
            {
                m_destButton.Frame.Size = new Size(this.Width, m_destButton.Frame.Size.Height);
                // y is set to minus the corner radius so rounded top corners would sit above the
                // edge. With the radius of 0 set in InitMap, the button sits at y = 0.
                m_destButton.Frame.Location = new Point((this.Width - m_destButton.Frame.Size.Width) / 2, -m_destButton.Frame.CornerRad);
            }

            if (m_gpsLocButton != null)
            {
                m_gpsLocButton.Frame.CornerRad = 10;
                // The GPS button is 80% of the control width and 50 px high, placed along the
                // bottom edge.
                m_gpsLocButton.Frame.Size = new Size(this.Width * 80 / 100, 50);
                m_gpsLocButton.Frame.Location = new Point((this.Width - m_destButton.Frame.Size.Width) / 2, this.Height -
                    m_gpsLocButton.Frame.Size.Height + m_destButton.Frame.CornerRad);
            }

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Re-renders the map image before repainting. Invalidate alone would only repaint what is
        /// already rendered.
        /// </summary>
        public void Redraw()
        {
            m_mapRenderer.RedrawMap();
            this.Invalidate();
        }

        /// <summary>
        /// Setting the centre goes through the viewport, whose Changed event raises
        /// ViewportChanged. Every pan path, including animation steps, ends here.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public mvLatLongPos Center
        {
            get
            {
                return m_viewport.Center;
            }
            set
            {
                m_viewport.Center = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ZoomLevel
        {
            // During a smooth zoom this returns the current value partway through the animation,
            // not the target.
            get { return m_viewport.ZoomLevel; }
            set
            {
                // With Smooth off the level applies at once and no animation flag is involved.
                if (!m_smooth)
                {
                    m_viewport.ZoomLevel = value;
                    return;
                }

                // A request made while any zoom or pan animation runs is discarded, not deferred.
                if (m_isAnimating)
                {
                    return;
                }
                m_isAnimating = true;
                // Animates from the current level to the target over 150 ms in 20 ms steps,
                // writing the X component of each value into the viewport. For example, ZoomIn
                // from 3 animates toward 2.
                Animation animation = new Animation((float)m_viewport.ZoomLevel, (float)value, 150, (object sender, AnimationEventArgs args) =>
                {
                    m_viewport.ZoomLevel = args.Value.X;
                });
                animation.Completed += (object sender, EventArgs args) =>
                {
                    m_isAnimating = false;
                };
                animation.Interval = 20;
                animation.Start();
            }
        }

        /// <summary>
        /// Rotation is the viewport's north direction in degrees. FollowGpsPos sets it from the
        /// negated GPS heading.
        /// </summary>
        public float Rotation
        {
            get { return m_viewport.NorthDirection; }
            set { m_viewport.NorthDirection = value; }
        }

        /// <summary>
        /// When true, FollowGpsPos still recentres on the GPS position but leaves the rotation
        /// alone.
        /// </summary>
        public bool RotationLocked
        {
            get { return m_rotationLocked; }
            set { m_rotationLocked = value; }
        }

        public void RotateAt(mvLatLongPos center, float degree)
        {
            m_viewport.RotateAt(center, degree);
        }

        bool ViewportChangedFlag
        {
            get { return m_viewportChangedFlag; }
            set { m_viewportChangedFlag = value; }
        }

        public event EventHandler ViewportChanged;

        /// <summary>
        /// Subscribers receive null event args. The flag is cleared after they run.
        /// </summary>
        protected void OnViewportChanged()
        {
            if (ViewportChanged != null)
            {
                ViewportChanged(this, null);
            }

            ViewportChangedFlag = false;
        }

        #region Zooming and Panning

        /// <summary>
        /// Fits the viewport to the rectangle the library reports as licensed.
        /// </summary>
        public void ShowEntireMap()
        {
            mvLatLongRect licRect = m_mapApp.GetLicenseLatLongRect();
            System.Console.WriteLine("ShowEntireMap: Licensed rect, topLeft={0}, bottomRight={1}", licRect.oTopLeft, licRect.oBottomRight);
            Viewport.ZoomToFit(licRect.oTopLeft, licRect.oBottomRight);
        }

        /// <summary>
        /// Adjust viewport to ensure a rectangle (in lat/long) is visible.
        /// </summary>
        /// <param name="rect"></param>
        public void EnsureVisible(mvLatLongRect rect)
        {
        }

        /// <summary>
        /// Adjust viewport to ensure all positions given is visible.
        /// </summary>
        /// <param name="posList"></param>
        public void EnsureVisible(List<mvLatLongPos> posList)
        {
            // The bounds start from opposite extremes so the first position sets both corners.
            // With an empty list they stay at the extremes.
            mvLatLongPos topLeft = new mvLatLongPos(double.MaxValue, double.MaxValue);
            mvLatLongPos bottomRight = new mvLatLongPos(double.MinValue, double.MinValue);

            foreach (mvLatLongPos pos in posList)
            {
                if (pos.nLat > bottomRight.nLat)
                    bottomRight.nLat = pos.nLat;
                if (pos.nLat < topLeft.nLat)
                    topLeft.nLat = pos.nLat;

                if (pos.nLong > bottomRight.nLong)
                    bottomRight.nLong = pos.nLong;
                if (pos.nLong < topLeft.nLong)
                    topLeft.nLong = pos.nLong;
            }
        }

        /// <summary>
        /// The centre changes only when the position's pixel falls outside the client area, and it
        /// jumps there without animation.
        /// </summary>
        public void EnsureVisible(mvLatLongPos pos)
        {
            System.Drawing.PointF p = this.LatLongToGDI(pos);
            if (!this.ClientRectangle.Contains((System.Drawing.Point.Round(p))))
            {
                this.Center = pos;
            }
        }

        public bool EnableMouseZooming
        {
            get { return m_enableMouseZooming; }
            set { m_enableMouseZooming = value; }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (m_enableMouseZooming)
            {
                // Scrolling toward the user, a negative delta, zooms out. Any other delta,
                // including zero, zooms in.
                if (e.Delta < 0)
                {
                    ZoomOut();
                }
                else
                {
                    ZoomIn();
                }
            }
        }

        public void ZoomIn()
        {
            // This uses the smooth ZoomLevel setter. The drag snapshot then copies whatever level
            // the viewport holds at that moment.
            ZoomLevel /= 1.5;
            if (m_origViewport != null)
            {
                m_origViewport.ZoomLevel = ZoomLevel;
            }
        }

        public void ZoomOut()
        {
            ZoomLevel *= 1.5;
            if (m_origViewport != null)
            {
                m_origViewport.ZoomLevel = ZoomLevel;
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool EnableMousePanning
        {
            get { return m_enableMousePanning; }
            set { m_enableMousePanning = value; }
        }

        public MouseButtons MouseButtonToPan
        {
            get { return m_mouseButtonToPan; }
            set { m_mouseButtonToPan = value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Dragging starts only when panning is enabled and the pressed button is the
            // configured one. Capture keeps move events coming while the cursor leaves the
            // control.
            if (m_enableMousePanning && m_mouseButtonToPan == e.Button)
            {
                this.Capture = true;
                m_isDragging = true;
                m_origPos = e.Location;
                m_origViewport = m_viewport.Clone();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_isDragging && m_mouseButtonToPan == e.Button)
            {
                // The new centre is the original viewport's lat/long at the screen centre shifted
                // opposite to the drag. For example, with an 800x600 viewport and a drag of
                // (50,20), dx = 350 and dy = 280, so the map follows the cursor.
                int x = e.X - m_origPos.X;
                int y = e.Y - m_origPos.Y;
                int dx = (int)(m_viewport.Size.Width * 0.5 - x);
                int dy = (int)(m_viewport.Size.Height * 0.5 - y);

                // Converting through the snapshot, not the live viewport, keeps each move relative
                // to where the drag began.
                mvLatLongPos pos = m_origViewport.PixToLatLong(dx, dy);
                this.Center = pos;
            }
        }

        /// <summary>
        /// Any button release ends the drag and frees the capture, even if it is not the pan
        /// button.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.Capture = false;
            m_isDragging = false;
        }

        #endregion

        #region Pixel-Lat/Long Conversion

        /// <summary>
        /// These pixel and lat/long conversions go through the live viewport, so they include the
        /// current zoom, rotation and size.
        /// </summary>
        public mvLatLongPos GDIToLatLong(int x, int y)
        {
            return m_viewport.PixToLatLong(x, y);
        }

        public PointF LatLongToGDI(mvLatLongPos pos)
        {
            return m_viewport.LatLongToPix(pos);
        }

        public PointF LatLongToGDI(double lat, double lon)
        {
            return m_viewport.LatLongToPix(new mvLatLongPos(lat, lon));
        }

        /// <summary>
        /// Shifts the viewport so that the given lat/long appears at pixel p.
        /// </summary>
        public void MoveLocationTo(mvLatLongPos pos, PointF p)
        {
            m_viewport.MoveLocationTo(pos, p);
        }

        #endregion

        public event PaintEventHandler PostPaint;
        /// <summary>
        /// Paint order is map image, data caption, each renderer in list order, then PostPaint, so
        /// host drawing ends up on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            StatisOnPaint++;
            base.OnPaint(e);

            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // The designer shows only a dashed border, because no map objects exist in design
            // mode.
            if (DesignMode)
            {
                using (Pen pen = new Pen(Color.DarkGray))
                {
                    pen.Width = 2;
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    g.DrawRectangle(pen, 0, 0, this.Size.Width - 1, this.Size.Height - 1);
                }
                return;
            }

            // The recorded init error message is drawn centred in place of the map.
            if (!this.Initialized)
            {
                string err = $"Error occurred when initialising the map.\nPlease contact Fabrikam Support quoting following message:\n---------------\n\n{m_initErrorMessage}";
                Color clr = Color.Red;
                using (StringFormat sf = StringFormat.GenericDefault)
                using (Font fnt = new Font("Arial", 12, FontStyle.Bold))
                using (SolidBrush br = new SolidBrush(clr))
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    g.DrawString(err, fnt, br, m_viewport.Size.Width * 0.5f, m_viewport.Size.Height * 0.5f, sf);
                }

                return;
            }

            m_mapRenderer.Draw(e);
            DrawMapDataInfo(e);

            // Renderers draw in list order, so items added later through Renderers cover earlier
            // ones.
            foreach (IRenderable r in m_renderers)
            {
                r.Draw(e);
            }

            if (PostPaint != null)
            {
                PostPaint(this, e);
            }
        }

        /// <summary>
        /// Draws the region, version and description of the chosen data set in a 30 px strip along
        /// the bottom. It does nothing when no data set was found.
        /// </summary>
        void DrawMapDataInfo(PaintEventArgs e)
        {
            if (m_mapDataInfo == null)
            {
                return;
            }

            int height = 30;
            // The strip starts 10 px from the left edge and spans the client width. The ellipsis
            // trimming below cuts long captions.
            RectangleF rf = new RectangleF(10, this.ClientSize.Height - height, this.ClientSize.Width, height);
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            using (StringFormat f = StringFormat.GenericDefault)
            {
                f.Alignment = StringAlignment.Near;
                f.LineAlignment = StringAlignment.Center;
                f.Trimming = StringTrimming.EllipsisCharacter;
                string s = string.Format("Region {0}, Ver {1} ({2})", m_mapDataInfo.Country, m_mapDataInfo.VersionText, m_mapDataInfo.Description);
                // The text is turned into a path at size 12 so it can be outlined. The control's
                // font supplies the family and style.
                path.AddString(s, this.Font.FontFamily, (int)this.Font.Style, 12, rf, f);
                path.CloseAllFigures();
                using (Pen pen = new Pen(Color.Black))
                {
                    pen.Width = 3;
                    pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Outset;
                    pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                    // The black 3 px outline is stroked first and the white fill drawn over it,
                    // leaving a dark border that keeps the text readable on any map colour.
                    e.Graphics.DrawPath(pen, path);
                    e.Graphics.FillPath(Brushes.White, path);
                }
                path.Dispose();
            }
        }

        /// <summary>
        /// Moves the centre halfway toward the chosen edge.
        /// </summary>
        public void Pan(Direction dir)
        {
            Pan(dir, 50);
        }

        /// <summary>
        /// The centre moves toward the chosen screen edge midpoint by percent of the distance.
        /// Values over 100 go past the edge, and zero or less throws.
        /// </summary>
        public void Pan(Direction dir, double percent)
        {
            if (percent <= 0)
            {
                throw new ArgumentOutOfRangeException("percent must greater than 0");
            }

            m_stopWatch.Reset();
            m_stopWatch.Start();

            Console.WriteLine("-----------");
            Console.WriteLine("Pan, direction={0}, percent={1}", dir, percent);

            mvLatLongPos orgPos = this.Center;
            mvLatLongPos exPos = new mvLatLongPos();

            // Edge midpoints are converted through the current viewport, so with rotation applied,
            // Left is the screen's left and not west.
            switch (dir)
            {
                case Direction.Left:
                    exPos = m_viewport.PixToLatLong(0, m_viewport.Size.Height * 0.5f);
                    break;
                case Direction.Right:
                    exPos = m_viewport.PixToLatLong(m_viewport.Size.Width, m_viewport.Size.Height * 0.5f);
                    break;
                case Direction.Up:
                    exPos = m_viewport.PixToLatLong(m_viewport.Size.Width * 0.5f, 0);
                    break;
                case Direction.Down:
                    exPos = m_viewport.PixToLatLong(m_viewport.Size.Width * 0.5f, m_viewport.Size.Height);
                    break;
            }

            // For example, percent 50 gives r = 0.5. If the edge lies 0.02 degrees of longitude
            // from the centre, the centre moves by 0.01.
            double r = percent / 100.0;

            mvLatLongPos newPos = orgPos;
            newPos.nLat += (exPos.nLat - orgPos.nLat) * r;
            newPos.nLong += (exPos.nLong - orgPos.nLong) * r;

            // Without smoothing the centre jumps directly. With smoothing it animates, subject to
            // the shared busy flag.
            if (!m_smooth)
            {
                this.Center = newPos;
                return;
            }

            if (m_isAnimating)
            {
                return;
            }

            m_isAnimating = true;
            // Interpolates the centre from the old to the new position over 150 ms, using PointF
            // conversions of the lat/long.
            Animation animation = new Animation((PointF)orgPos, (PointF)newPos, 150, (object sender, AnimationEventArgs args) =>
            {
                this.Center = mvLatLongPos.FromPointF(args.Value);
            });
            animation.Completed += (object sender, EventArgs args) =>
            {
                m_isAnimating = false;
            };
            animation.Start();
        }

        public void PanTo(mvLatLongPos target)
        {
            if (!m_smooth)
            {
                this.Center = target;
                return;
            }

            // PanTo animates from the current centre like Pan, but to an absolute target. It is
            // also dropped while another animation runs.
            mvLatLongPos orgPos = m_viewport.Center;

            if (m_isAnimating)
            {
                return;
            }

            m_isAnimating = true;
            Animation animation = new Animation((PointF)orgPos, (PointF)target, 150, (object sender, AnimationEventArgs args) =>
            {
                this.Center = mvLatLongPos.FromPointF(args.Value);
            });
            animation.Completed += (object sender, EventArgs args) =>
            {
                m_isAnimating = false;
            };
            animation.Start();
        }

        public bool Smooth
        {
            get { return m_smooth; }
            set { m_smooth = value; }
        }

        public bool NightMode
        {
            get { return m_skin == NightSkinFilename; }
            set
            {
                // Ignored before InitMap has built the renderer, so in design mode the skin stays
                // at its day default.
                if (m_mapRenderer == null)
                {
                    return;
                }
                m_skin = value ? NightSkinFilename : DaySkinFilename;
                m_mapRenderer.SetSkin(m_skin, CustomeSkinFilename);
                UpdateTurnArrowSettings();
                this.Invalidate();
            }
        }

        public List<PlaceMark> PlaceMarks
        {
            get { return m_placemarks; }
        }

        void DrawPlacemarks(PaintEventArgs e)
        {
            // draw shadows
            foreach (PlaceMark pp in m_placemarks)
            {
                // Shadows are drawn in a separate first pass so no shadow covers another
                // placemark's icon.
                m_placeMarkRenderer.DrawShadow(e, pp);
            }
            // draw icons
            foreach (PlaceMark pp in m_placemarks)
            {
                m_placeMarkRenderer.DrawIcon(e, pp);
            }
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoFollowGpsPos
        {
            get { return m_autoFollowGpsPos; }
            // Turning follow on snaps to the current calibrated position at once, without waiting
            // for the next GPS event.
            set
            {
                m_autoFollowGpsPos = value;
                if (m_autoFollowGpsPos)
                {
                    FollowGpsPosCalibrated();
                }
            }
        }

        void m_followGpsTimer_Tick(object sender, EventArgs e)
        {
        }

        void FollowGpsPosCalibrated()
        {
            // Following needs a raw GPS fix as well as a calibrated one. Without both it does
            // nothing.
            if (m_nav == null || m_nav.GpsPos == null || !m_nav.GpsPos.HasValue)
            {
                return;
            }

            if (m_nav.GpsPosCalibrated != null && m_nav.GpsPosCalibrated.HasValue)
            {
                FollowGpsPos(m_nav.GpsPosCalibrated.Value);
            }
        }

        /// <summary>
        /// Places the GPS position at horizontal centre and 75% down the client area, then turns
        /// the map to the heading. Each step is skipped when the change is within its threshold.
        /// </summary>
        void FollowGpsPos(mvGPSPos pos)
        {
            bool needRedraw = false;

            // move
            PointF p = m_viewport.LatLongToPix(pos.oPt);
            // The move is tried on a copy first, to measure how far the GPS point would shift on
            // screen. For example, in an 800x600 control the target is (400,450), and a point now
            // at (405,446) stays put.
            Viewport newViewport = new Viewport(m_viewport);
            newViewport.MoveLocationTo(pos.oPt, new PointF(this.ClientSize.Width * 0.5f, this.ClientSize.Height * 0.75f));
            PointF newP = newViewport.LatLongToPix(pos.oPt);

            // A shift over the threshold on either axis moves the live viewport. A smaller shift
            // only asks for a redraw.
            if (Math.Abs(newP.X - p.X) > m_followGpsMoveThreshold || Math.Abs(newP.Y - p.Y) > m_followGpsMoveThreshold)
            {
                m_viewport.MoveLocationTo(pos.oPt, new PointF(this.ClientSize.Width * 0.5f, this.ClientSize.Height * 0.75f));
            }
            else
            {
                needRedraw = true;
            }

            // Rotate

            if (!RotationLocked)
            {
                // The north direction is the negated heading. The loops below bring it within 180
                // degrees of the current value so the map turns the short way.
                float newRot = -pos.nHeading;

                // Reduces the value to within ±360. The remainder keeps its sign, so -370 becomes
                // -10.
                while (newRot < -360 || newRot > 360)
                {
                    newRot %= 360;
                }

                // For example, with NorthDirection -350 and heading 20, newRot -20 is 330 above it
                // and becomes -380. The gap is then 30, over the 15 degree threshold, so the map
                // rotates.
                while (newRot - m_viewport.NorthDirection > 180)
                {
                    newRot -= 360;
                }
                while (newRot - m_viewport.NorthDirection < -180)
                {
                    newRot += 360;
                }

                if (Math.Abs(m_viewport.NorthDirection - newRot) > m_followGpsRotateThreshold)
                {
                    m_viewport.RotateAt(pos.oPt, newRot);
                }
                else
                {
                    needRedraw = true;
                }
            }

            // A skipped move or rotation leaves the viewport unchanged, so the map is redrawn
            // explicitly to show the new GPS arrow.
            if (needRedraw)
            {
                this.Redraw();
            }
        }

        public AddressFinder AddressFinder
        {
            get { return m_addrFinder; }
        }

        public Navigator Navigator
        {
            get { return m_nav; }
        }

        /// <summary>
        /// Reads the NextTurnArrow section of SkinDayMisc.ini from the assembly's folder. Size
        /// defaults to 300x300 and alpha to 150 when keys are absent, and the section names are
        /// echoed to the console.
        /// </summary>
        void UpdateTurnArrowSettings()
        {
            // The folder comes from the executing assembly's CodeBase, not from the current
            // directory.
            string exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            IniReader reader = new IniReader(exePath + "\\" + "SkinDayMisc.ini");
            foreach (string s in reader.GetSectionNames())
            {
                Console.WriteLine(s);
            }

            reader.Section = "NextTurnArrow";
            this.m_nextTurnArrow.Size = new Size(reader.ReadInteger("Width", 300),
                reader.ReadInteger("Height", 300));
            this.m_nextTurnArrow.Alpha = (byte)reader.ReadInteger("Alpha", 150); ;
            reader.ReadInteger("CurveRadius", 30);
            this.m_nextTurnArrow.Location = new Point(10, 10);
        }

        /// <summary>
        /// Returns true only for a turn whose nMetresFromLastTurn is under 220. For example, 219
        /// allows speaking and 220 does not.
        /// </summary>
        bool CanSpeakTurnArrow(Cydelio.mvTurn? t)
        {
            if (!t.HasValue)
            {
                return false;
            }
            if (t.Value.nMetresFromLastTurn < 220)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The turn placemark is drawn first so the small arrow sits on top of it.
        /// </summary>
        void DrawTurnArrow(PaintEventArgs e)
        {
            if (m_turnPlaceMark != null)
            {
                this.m_placeMarkRenderer.Draw(e, m_turnPlaceMark);
            }

            if (m_turnArrow != null)
            {
                m_turnArrow.Draw(e);
            }
        }

        /// <summary>
        /// Use cydelio speek function to speak a text.
        /// </summary>
        /// <param name="text">Text to speak.</param>
        public void Speak(string text)
        {
            this.Speak(text, false);
        }

        /// <summary>
        /// With putThisOffIfSpeaking false, the queue is cleared, its timer stopped and the text
        /// spoken at once. With true, the text is spoken if the library is idle; otherwise it is
        /// queued once and drained later. Nothing happens before a successful init.
        /// </summary>
        public void Speak(string text, bool putThisOffIfSpeaking)
        {
            if (!this.Initialized)
            {
                return;
            }
            if (!putThisOffIfSpeaking)
            {
                m_speakMessages.Clear();
                if (m_speakQueueTimer != null)
                {
                    m_speakQueueTimer.Enabled = false;
                }
                m_mapApp.Speak(text);
                return;
            }

            // put this into queue.
            if (!m_mapApp.IsSpeaking())
            {
                m_mapApp.Speak(text);
                return;
            }

            // A text already waiting is not added again, so repeated prompts while speaking
            // collapse to one.
            if (m_speakMessages.Contains(text))
            {
                return;
            }

            m_speakMessages.Enqueue(text);

            // The timer is created on first use with a 1 s interval and reused afterwards.
            if (m_speakQueueTimer == null)
            {
                m_speakQueueTimer = new Timer();
                m_speakQueueTimer.Tick += new EventHandler(m_speakQueueTimer_Tick);
                m_speakQueueTimer.Interval = 1000;
            }

            m_speakQueueTimer.Enabled = true;
        }

        void m_speakQueueTimer_Tick(object sender, EventArgs e)
        {
            // The timer is disabled first and re-enabled only while messages remain, so an empty
            // queue stops ticking.
            m_speakQueueTimer.Enabled = false;
            if (m_speakMessages.Count == 0)
            {
                return;
            }

            // If the library is still speaking, nothing is dequeued and the next tick tries again.
            if (!m_mapApp.IsSpeaking())
            {
                string txt = m_speakMessages.Dequeue();
                m_mapApp.Speak(txt);
            }

            if (m_speakMessages.Count > 0)
            {
                m_speakQueueTimer.Enabled = true;
            }
        }

        public bool NavigationVoiceEnabled
        {
            get { return m_navigationVoiceEnabled; }
            set { m_navigationVoiceEnabled = value; }
        }

        public void SpeakAndShowNextTurn()
        {
            this.SpeakAndShowNextTurn(5000);
        }

        /// <summary>
        /// Shows the large next-turn sign and, if voice is on, speaks the navigator's next-turn
        /// message. A duration of 0 leaves the sign visible, a positive one sets a reverse repeat
        /// with that interval and hides the sign when done, and a negative one throws.
        /// </summary>
        public void SpeakAndShowNextTurn(int duration)
        {
            if (duration < 0)
            {
                throw new ArgumentOutOfRangeException("duration must be >= 0.");
            }

            // With no next turn nothing is shown or spoken.
            Cydelio.mvTurn? t = m_nav.NextTurn;
            if (t == null || !t.HasValue)
            {
                return;
            }

            m_nextTurnArrow.Turn = t.Value;
            m_nextTurnArrow.Visible = true;

            // Slides the sign from just above the top edge down to y = 20 over 400 ms, keeping its
            // X position.
            Animation animation = new Animation(-m_nextTurnArrow.Size.Height, 20, 400, (object sender, AnimationEventArgs args) =>
            {
                // Alpha rises with animation progress, from 0 at the start to 150 at 100%.
                m_nextTurnArrow.Alpha = (byte)(args.Percent * 150f / 100f);
                m_nextTurnArrow.Location = new Point(m_nextTurnArrow.Location.X, (int)args.Value.X);
                this.Invalidate();
            });

            // These settings apply only when a positive duration was given.
            if (duration > 0)
            {
                animation.Completed += (object sender, EventArgs args) =>
                {
                    m_nextTurnArrow.Visible = false;
                };
                animation.RepeatCount = 2;
                animation.ReverseRepeat = true;
                animation.RepeatInterval = duration;
            }

            animation.Interval = 20;

            animation.Start();

            // The voice prompt comes from the navigator, not from Speak, so it bypasses the speech
            // queue.
            if (this.m_navigationVoiceEnabled)
            {
                this.m_nav.SpeakNextTurnMsg();
            }
        }

        public void ShowTurnPlaceMark(Cydelio.mvTurn turn)
        {
            if (m_turnPlaceMark == null)
            {
                m_turnPlaceMark.Location = turn.oPt;
            }
            else
            {
                // The placemark glides from its current location to the turn point over 400 ms,
                // repainting at each step.
                PointF orig = (PointF)m_turnPlaceMark.Location;
                PointF newpt = (PointF)turn.oPt;
                Animation animation = new Animation(orig, newpt, 400, (object sender, AnimationEventArgs args) =>
                {
                    m_turnPlaceMark.Location = mvLatLongPos.FromPointF(args.Value);
                    this.Invalidate();
                });

                animation.Start();
            }

            this.Invalidate();
        }

        /// <summary>
        /// Fixed size 150x120, alpha 200 and location (10,10) are applied on every call, overriding
        /// what OnSizeChanged set.
        /// </summary>
        public void ShowTurnArrow(Cydelio.mvTurn turn)
        {
            // draw the little round turn arrow on the bottom-left corner.
            m_turnArrow.Turn = turn;
            m_turnArrow.Alpha = 200;
            m_turnArrow.Size = new Size(150, 120);
            m_turnArrow.Location = new Point(10, 10);
            m_turnArrow.Visible = true;

            this.Invalidate();
        }

        /// <summary>
        /// Also hides the turn placemark. Both are guarded by the turn arrow check because they are
        /// created together in InitMap.
        /// </summary>
        public void HideTurnArrow()
        {
            if (m_turnArrow != null)
            {
                m_turnArrow.Visible = false;
                this.m_turnPlaceMark.Visible = false;

                this.Invalidate();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// The Size set here raises OnSizeChanged before InitMap runs, which is why that handler
        /// null-checks everything except the viewport.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Mapping
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "Mapping";
            this.Size = new System.Drawing.Size(469, 315);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
