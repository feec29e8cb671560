/*
 * Keeps a local store of files, mostly images, together with a register DataSet that is saved as
 * XML data plus an XSD schema in the store directory. UploadAsync copies a file into the store,
 * records or refreshes its register row and queues it on a FileQueue. A timer thread started by
 * StartUploadDownload then repeatedly uploads queued files and downloads rows flagged for
 * download. The register and the queue are both built lazily on first use. The queue is rebuilt
 * from rows still marked for upload, and the UploadFinished callback clears that mark. Most
 * register reads and writes run under one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using static GenLib.Config;
using GenLib.Configuration;
using GenLib.Threads;
using GenLib.Utils;
using Exception = System.Exception;

namespace RMSLib
{
    public class FileManager
    {
        private static readonly string LogSource = "FileManager";
        private long _MaxStoreSize;
        
        /// <summary>
        /// Guards the register DataSet. Monitor locks are reentrant, so StoreDataSet can take this
        /// lock again from code that already holds it.
        /// </summary>
        private object _dataSetLock = new object();
        /// <summary>
        /// Loads the register on first access by reading the schema and then the data from the
        /// store directory. If no register loads, it builds an empty "Files" table with the full
        /// column set. Later accesses return the cached instance.
        /// </summary>
        private DataSet DataSet
        {
            get
            {
                // Records whether a register on disk was loaded. While it stays false, an empty
                // table is built below.
                bool _read = false;
                if (_ds == null)
                {
                    if (File.Exists(Path.Combine(_FileStoreDirectory, _XMLDataStore)))
                    {
                        _ds = new DataSet();
                        try
                        {
                            // The schema is read before the data so that typed columns, such as
                            // the DateTime fields and the byte[] thumb, come back with their types
                            // rather than as text.
                            _ds.ReadXmlSchema(Path.Combine(_FileStoreDirectory, _XSDDataStore));
                            _ds.ReadXml(Path.Combine(_FileStoreDirectory, _XMLDataStore));
                            _read = true;
                        }
                        catch (Exception E)
                        {
                            GenLib.Utils.Log.Add("Unable to read file registry. Exception: " + E.Message, LogSource);
                            // The unreadable register is kept beside it, so the empty one saved next
                            // does not lose its records.
                            File.Copy(Path.Combine(_FileStoreDirectory, _XMLDataStore), Path.Combine(_FileStoreDirectory, _XMLDataStore + ".bad"), true);
                        }
                        // Runs only for a register that loaded successfully but whose schema lacks
                        // the thumb column. The column is added and a thumbnail is built for each
                        // row from its stored file. For a file that cannot load as an image,
                        // AddThumb logs and leaves the cell empty.
                        if (_read && !_ds.Tables["files"].Columns.Contains("thumb"))
                        {
                            _ds.Tables["files"].Columns.Add(new DataColumn("thumb", typeof(byte[])));
                            for (int i = 0; i < _ds.Tables["files"].Rows.Count; i++)
                                AddThumb(_ds.Tables["files"].Rows[i], _ds.Tables["files"].Rows[i]["filename"].ToString());
                        }
                    }

                    // Reached both when no register file exists and when reading it threw. A
                    // register that could not be read is replaced by an empty one, and the next
                    // StoreDataSet overwrites it on disk; its copy ".bad" keeps the records.
                    if (!_read)
                    {
                        _ds = new DataSet();
                        _ds.Tables.Add("Files");
                        DataTable T = _ds.Tables["Files"];
                        // Columns added without a type hold strings. The upload, download and
                        // havelocalcopy flags are stored as "True" or "False" text, which is why
                        // the Select filters compare against those words.
                        T.Columns.Add("filename");
                        T.Columns.Add("id");
                        T.Columns.Add("type");
                        T.Columns.Add("used");
                        T.Columns.Add("datetimeadded", typeof(DateTime));
                        T.Columns.Add("datetimeused", typeof(DateTime));
                        T.Columns.Add("datetimechanged", typeof(DateTime));
                        T.Columns.Add("servercrc");
                        T.Columns.Add("filecrc");
                        T.Columns.Add("upload");
                        T.Columns.Add("download");
                        T.Columns.Add("size");
                        T.Columns.Add("havelocalcopy");
                        T.Columns.Add("parameters");
                        T.Columns.Add("nextaction");
                        T.Columns.Add("crc");
                        T.Columns.Add(new System.Data.DataColumn("thumb", typeof(byte[])));
                        T.Columns.Add("JobNo");

                    }
                }
                return _ds;
            }
        }

        private FileQueue _fq;
        private string _FileStoreDirectory;
        private string _UploadURL;
        private string _DownloadURL;
        /// <summary>
        /// Builds the queue from every register row whose upload flag is still "True", so files
        /// queued before a restart are sent again. Each queued file gets UploadFinished as its
        /// completion callback.
        /// </summary>
        private FileQueue FileQueue
        {
            get
            {
                if (_fq == null)
                {
                    // (true).ToString() yields "True", which is the same text UploadAsync writes
                    // into the flag.
                    DataRow[] dr = DataSet.Tables["Files"].Select("upload='" + (true).ToString() + "'");
                    _fq = new FileQueue();
                    _fq.Destination = Destination;
                    for (int i = 0; i < dr.Length; i++)
                    {
                        // Parameters are stored as key_value pairs joined by ';', for example
                        // "JobNo_123;mode_Add". Only the first underscore splits, so a value keeps
                        // its own underscores. A pair with no underscore makes j[1] throw, and
                        // a repeated key makes Hashtable.Add throw.
                        string[] ht = (dr[i]["parameters"].ToString().Split(';'));
                        Hashtable ht2 = new Hashtable();
                        foreach(string x in ht)
                        {
                            string[] j = x.Split(new char[] { '_' }, 2);
                            ht2.Add(j[0], j[1]);
                        }
                        // Each restored entry uses the stored path, the stored MIME type and the
                        // id, together with the parameters parsed back from the stored string.
                        _fq.AddFile(dr[i]["filename"].ToString(), dr[i]["type"].ToString(),dr[i]["id"].ToString(),new FileQueue.UploadFinishedDelegate(UploadFinished), ht2);
                    }
                }
                return _fq;
            }

        }
        private DataSet _ds;

        /// <summary>
        /// Sets how many attempt slots Timeouts creates. The constructor sets it to 3.
        /// </summary>
        private int _MaxTries;
        private Hashtable _Timeouts = null;
        /// <summary>
        /// A lazily filled table keyed by attempt number as a string. With _MaxTries 3 it holds
        /// keys "1", "2" and "3", each with the value "15".
        /// </summary>
        private Hashtable Timeouts
        {
            get
            {
                if (_Timeouts != null) return _Timeouts;
                _Timeouts = new Hashtable();
                for (int i = 1; i <= _MaxTries; i++)
                    _Timeouts[i.ToString()] = (15).ToString();
                return _Timeouts;
            }
        }
        public string AppCode
        {
            get
            {
                return _app;
            }
            set
            {
                _app = value;
            }
        }
        public ImageUploadDestination Destination { get; private set; }
        #region Public Methods
        /// <summary>
        /// Creates the store directory if it is missing, sets the defaults (3 tries and app code
        /// "N") and registers the folder with FileCleaner using the argument 2. The register itself
        /// is not read until DataSet is first used.
        /// </summary>
        public FileManager(string path, int maxSize, string uploadURL, string downloadURL, ImageUploadDestination dest)
        {
            _FileStoreDirectory = path;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            _MaxStoreSize = maxSize;
            _UploadURL = uploadURL;
            _DownloadURL = downloadURL;
            _MaxTries = 3;
            _app = "N";
            Destination = dest;

            FileCleaner.Instance.SetFolder(_FileStoreDirectory, 2);
        }
        /// <summary>
        /// Returns null for every id.
        /// </summary>
        public System.IO.FileStream GetFileStream(string id)
        {
           
            return null ;
        }
        /// <summary>
        /// Does no network work itself. It copies the file into the store as the id plus the source
        /// extension, adds bookkeeping keys to ht, records a new row or refreshes a changed one,
        /// then saves and queues the file. The timer thread performs the actual upload.
        /// </summary>
        public void UploadAsync(string filename, string id, string type, Hashtable ht)
        {
            if (!Directory.Exists(_FileStoreDirectory))
            {
                Directory.CreateDirectory(_FileStoreDirectory);
            }
            bool add = true;
            // LastIndexOf('.') returns -1 for a name without an extension, and Substring(-1) then
            // throws. For example, "C:\pics\a.jpg" with id "J1" becomes "<store>/J1.jpg".
            string filePath = Path.Combine(_FileStoreDirectory, id + filename.Substring(filename.LastIndexOf('.')));
            // Hash of the source file. It is compared with the stored filecrc to tell changed
            // content from an unchanged resend.
            string filecrc = General.GenerateHash(filename);
            lock (_dataSetLock)
            {
                DataTable dt = DataSet.Tables["Files"];
                DataRow[] drs = dt.Select("id='" + id + "'");
                
                string processName = "Upload";
                // ht must not be null, because it is indexed here. It must also not already
                // contain AppCode, process, Mdt, UniqueKey or DocType, because Hashtable.Add
                // throws on a duplicate key.
                string msgCode = ht["MessageCode"] as string;
                // The process name depends on MessageCode. A missing or empty code gives
                // "Job-Image-Capture". "__CUSTOM" is blanked and keeps "Upload", and any other
                // code also keeps "Upload".
                if (string.IsNullOrEmpty(msgCode))
                {
                    processName = "Job-Image-Capture";
                }
                else if(msgCode =="__CUSTOM")
                {
                    ht["MessageCode"] = string.Empty;
                }

                ht.Add("AppCode", AppCode);
                ht.Add("process", processName);
                ht.Add("Mdt", GenLib.Device.DeviceId);
                ht.Add("UniqueKey", id);
                ht.Add("DocType", type);
                ht.Add("DocName", id + filename.Substring(filename.LastIndexOf('.')));
                
                // Flattens ht into the stored parameter string that the FileQueue getter splits
                // back apart. For example, {JobNo:"7", DocType:"jpg"} becomes
                // "JobNo_7;DocType_jpg", though Hashtable enumeration order is not fixed.
                string param = "";
                int i = 0;
                if (ht != null)
                {
                    foreach (object x in ht.Keys)
                    {
                        if (i != 0)
                            param += ";";
                        else
                            i = 1;
                        param += (x.ToString()) + "_" + (ht[x].ToString());
                    }
                }
                if (drs == null || drs.Length == 0)
                {
                    //new file
                    File.Copy(filename, filePath, true);
                    // Resets the attributes on the store copy so that a read-only flag copied from
                    // the source does not block the later delete or overwrite of this file.
                    new FileInfo(filePath).Attributes = FileAttributes.Normal;
                    DataRow dr = dt.NewRow();
                    dr["upload"] = (true).ToString();
                    dr["datetimechanged"] = DateTime.UtcNow;
                    dr["datetimeused"] = DateTime.UtcNow;
                    dr["datetimeadded"] = DateTime.UtcNow;
                    dr["filecrc"] = filecrc;
                    // The stored type is the MIME type derived from the extension. The caller's
                    // type argument travels only as DocType in ht.
                    dr["type"] = GetMIMEType(filePath);
                    dr["filename"] = filePath;
                    dr["size"] = new FileInfo(filePath).Length;
                    dr["id"] = id;
                    dr["servercrc"] = "";
                    dr["havelocalcopy"] = (true).ToString();
                    dr["used"] = 0;
                    // The mode pair is added only to the stored string. The ht passed to AddFile
                    // below does not contain it, but a queue rebuilt from the register does.
                    param += (";mode_Add");
                    dr["parameters"] = param;
                    dr["nextaction"] = "Add";
                    AddThumb(dr, filePath);
                    dr["JobNo"] = ht["JobNo"];
                    dt.Rows.Add(dr);
                }
                else
                {
                    // Changed content deletes the old stored file and copies the new one, whose
                    // path can differ if the extension changed. It then refreshes the row with
                    // nextaction "Upd". Equal hashes set add to false, so nothing is saved or
                    // queued, although ht has already received the extra keys.
                    if (drs[0]["filecrc"].ToString() != filecrc)
                    {
                        //file updated
                        File.Delete(drs[0]["filename"].ToString());
                        File.Copy(filename, filePath, true);
                        drs[0]["upload"] = (true).ToString();
                        drs[0]["datetimechanged"] = DateTime.UtcNow;
                        drs[0]["filecrc"] = filecrc;
                        drs[0]["type"] = GetMIMEType(filePath);
                        drs[0]["filename"] = filePath;
                        drs[0]["size"] = new FileInfo(filePath).Length;
                        drs[0]["nextaction"] = "Upd";
                        param += (";mode_Upd");
                        drs[0]["parameters"] = param;
                        AddThumb(drs[0], filePath);
                        drs[0]["JobNo"] = ht["JobNo"];
                    }
                    else add = false;
                }
            }
            // Saving and queuing happen after the lock is released. StoreDataSet takes the lock
            // itself.
            if (add)
            {
                StoreDataSet();
                // The live ht, with the added keys, goes to the queue, and the type passed is the
                // MIME type.
                this.FileQueue.AddFile(filePath, GetMIMEType(filePath), id, new FileQueue.UploadFinishedDelegate(UploadFinished), ht);
            }
        }
        /// <summary>
        /// Scales the whole image into a 50 by 50 bitmap, without keeping the aspect ratio, and
        /// stores it as JPEG bytes in the row's thumb cell. If the image cannot be loaded, the
        /// error is logged under "Load Image" and the cell is left unchanged.
        /// </summary>
        private void AddThumb(DataRow dr, string path)
        {
            int x = 50;
            int y = 50;
            bool ok = false;
            Graphics g = null;
            Bitmap image = null;
            Bitmap thumb = null;
            try
            {
                image = new Bitmap(path);
                // Bitmap takes width and then height, and both are 50 here.
                thumb = new Bitmap(y, x);
                g = Graphics.FromImage(thumb);
                g.DrawImage(image, new Rectangle(0, 0, y, x), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                ok = true;
            }
            catch (Exception ex)
            {
                GenLib.Utils.Log.Add(ex.Message, "Load Image");
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                    g = null;
                }

                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }

            // Copies the saved JPEG in 200-byte chunks into buf, growing it by 65500 bytes
            // whenever the next chunk would overflow. The result is then trimmed to exactly p
            // bytes. For example, a 3000-byte thumbnail fits in the first buffer and ends up as a
            // 3000-byte array.
            byte[] buf = new byte[65500];
            byte[] tem = new byte[200];
            int read = 0;
            int p = 0;
            if (ok)
            {
                Stream newMemStream = new MemoryStream();
                thumb.Save(newMemStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                newMemStream.Position = 0;
                while ((read = newMemStream.Read(tem, 0, 200)) != 0)
                {
                    if (buf.Length < p + read)
                    {
                        byte[] temBuffer = buf;
                        buf = new byte[temBuffer.Length + 65500];
                        Array.Copy(temBuffer, 0, buf, 0, temBuffer.Length);
                    }
                    Array.Copy(tem, 0, buf, p, read);
                    p += read;
                }

                if (buf.Length != p)
                {
                    tem = buf;
                    buf = new byte[p];
                    Array.Copy(tem, 0, buf, 0, p);
                }

                newMemStream.Close();
                dr["thumb"] = buf;
            }
        }

        /// <summary>
        /// Creates the timer thread only once. Each tick runs MainThread, and further calls while
        /// it exists do nothing.
        /// </summary>
        public void StartUploadDownload()
        {
            GenLib.Utils.Log.Add("Start upload & download.", LogSource);
            if (uploadDownload == null)
            {
                uploadDownload = new tTimerThread("GPS Reader");
                uploadDownload.TimerEvent += new GenLib.Threads.tTimerThread.TimerDelegate(MainThread);
                uploadDownload.StartTimer(Vars.GPSInterval, 500);
            }
        }
        /// <summary>
        /// Stops the timer and aborts the queue's current upload. It then polls every 200 ms until
        /// MainThread clears threadActive, and drops the timer so that a later Start creates a new
        /// one.
        /// </summary>
        public void StopUploadDownload()
        {
            GenLib.Utils.Log.Add("Stop upload & download.", LogSource);
            if (uploadDownload != null)
            {
                uploadDownload.StopTimer();
                this.FileQueue.AbortUpload();
                while (threadActive)
                {
                    System.Threading.Thread.Sleep(200);
                }
                uploadDownload = null;
            }
        }

        /// <summary>
        /// Parses the stored string for attempt i. An attempt number with no entry, such as 4 when
        /// there are 3 tries, makes the lookup return null and ToString throw.
        /// </summary>
        public int GetTimeout(int i)
        {
            return int.Parse(Timeouts[i.ToString()].ToString());
        }

        /// <summary>
        /// Stores the value as text. A key beyond _MaxTries is simply added.
        /// </summary>
        public void SetTimeout(int i, int time)
        {
            Timeouts[i.ToString()] = time.ToString();
        }

        /// <summary>
        /// Matches every id containing partialID through LIKE '*...*'. It adds one to each match's
        /// used counter, which is not saved here, and returns its thumbnail or the "Not_Avaliable"
        /// resource image. The image order follows the Select order, which is the same order
        /// RemoveImage indexes into.
        /// </summary>
        public ImageList GetImages(string partialID)
        {
            ImageList il = new ImageList();
            lock (_dataSetLock)
            {
                DataRow[] rows = DataSet.Tables["files"].Select("id like '*" + partialID + "*'");
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i]["used"] = int.Parse(rows[i]["used"].ToString()) + 1;
                    if (rows[i]["thumb"] != null && rows[i]["thumb"] != DBNull.Value)
                    {
                        il.Images.Add(new Bitmap(new System.IO.MemoryStream((byte[])rows[i]["thumb"])));
                    }
                    else
                    {
                        System.Resources.ResourceManager rm = new System.Resources.ResourceManager("GenLib2.Queue.Images", Assembly.GetExecutingAssembly());
                        il.Images.Add((System.Drawing.Image)rm.GetObject("Not_Avaliable"));
                    }
                }
            }
            return il;
        }

        /// <summary>
        /// Deletes the stored file and the row at position index among the same partial-id matches
        /// as GetImages, then saves. An index past the matches does nothing.
        /// </summary>
        public void RemoveImage(string partialID, int index)
        {
            lock (_dataSetLock)
            {
                DataRow[] rows = DataSet.Tables["files"].Select("id like '*" + partialID + "*'");
                if (rows.Length > index)
                {
                    File.Delete(rows[index]["filename"].ToString());
                    DataSet.Tables["files"].Rows.Remove(rows[index]);
                    StoreDataSet();
                }
            }
        }

        /// <summary>
        /// Parses the text after the first occurrence of partialID in each matching id and returns
        /// the largest value, or 0 if nothing matches. For example, partialID "J5_" with ids "J5_1"
        /// and "J5_3" gives 3. An id with nothing numeric after the match makes int.Parse throw.
        /// </summary>
        public int GetHighestExtra(string partialID)
        {
            int ret = 0;
            lock (_dataSetLock)
            {
                DataRow[] rows = DataSet.Tables["files"].Select("id like '*" + partialID + "*'");
                for (int i = 0; i < rows.Length; i++)
                {
                    int tst = int.Parse(rows[i]["id"].ToString().Substring(rows[i]["id"].ToString().IndexOf(partialID) + partialID.Length));
                    if (tst > ret) ret = tst;
                }
            }
            return ret;
        }
        /// <summary>
        /// Takes the text after the last dot and compares it case-sensitively, so "PHOTO.JPG" maps
        /// to application/octet-stream. A name with no dot gives LastIndexOf -1, so the whole name
        /// is treated as the extension.
        /// </summary>
        string GetMIMEType(string filename)
        {
            string ext = (filename.Substring(filename.LastIndexOf(".") + 1));
            if (ext == "jpg")
                return "image/jpeg";
            if (ext == "gif")
                return "image/gif";
            if (ext == "png")
                return "image/png";
            if (ext == "txt")
                return "text/plain";
            if (ext == "rtf")
                return "text/rtf";
            if (ext == "html")
                return "text/html";
            if (ext == "htm")
                return "text/html";
            return "application/octet-stream";
        }
        
        #endregion

        #region Private Methods
        tTimerThread uploadDownload;
        string _app;
        /// <summary>
        /// One timer tick runs the upload pass and then the download pass. threadActive is what
        /// lets StopUploadDownload wait for a pass to end.
        /// </summary>
        private void MainThread()
        {
            threadActive = true;
            UploadFiles();
            DownloadFiles();
            threadActive = false;
        }

        bool threadActive = false;
        /// <summary>
        /// The register data and schema file names inside the store directory. The getter and
        /// StoreDataSet both use them.
        /// </summary>
        private static string _XMLDataStore = "Register.xml.txt";
        private static string _XSDDataStore = "Register.xsd.txt";
        /// <summary>
        /// Writes the data and then the schema. The getter reads them in the opposite order.
        /// </summary>
        private void StoreDataSet()
        {
            lock (_dataSetLock)
            {
                DataSet.WriteXml(Path.Combine(_FileStoreDirectory, _XMLDataStore));
                DataSet.WriteXmlSchema(Path.Combine(_FileStoreDirectory, _XSDDataStore));
            }
        }
        /// <summary>
        /// Skips the pass when image capture is invalid or the URL is empty. Otherwise it calls
        /// Upload while the queue still has files, at most Vars.ImageMaxTries times. The URL, the
        /// try count and the timeout all come from Vars.
        /// </summary>
        private void UploadFiles()
        {
            if (!Vars.ImageCaptureIsValid)
            {
                GenLib.Utils.Log.Add("Image capture disabled or invalid, not uploading any image file.", LogSource);
                return;
            }
            string uploadURL = Vars.ImageUploadURL ;
            if (uploadURL == "") return;
          
            int maxTries = Vars.ImageMaxTries;
         
            int t = 0;
            while (this.FileQueue.HasFiles && t < maxTries)
            {
                FileQueue.Upload(uploadURL, Vars.ImageTimeout);
                t++;
            }
        }
       
        /// <summary>
        /// For each row flagged download='True', it requests the file by id and writes the reply to
        /// the row's stored path. Only an application/octet-stream body whose byte count equals
        /// ContentLength counts as a success. Text/html replies and any other content type count as
        /// failures, which are logged.
        /// </summary>
        private void DownloadFiles()
        {
            string URL;
            DataRow[] rows;
            FileStream stream = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;
            string FileName = "";
            string message = "";
            bool DLWorked = false;
            long FileSize = 0;

            URL = Vars.ImageDownloadURL;
            if (URL == "") return;
            // The Select and the later row updates run under the lock.
            lock (_dataSetLock)
                rows = DataSet.Tables["files"].Select("download='True'");
            for (int i = 0; i < rows.Length; i++)
            {
                FileName = rows[i]["filename"].ToString();
                // Each row starts as not downloaded, so an earlier row's success is not carried over.
                DLWorked = false;
                HttpWebResponse Resp = null;
                try
                {
                    WebRequest Req;
                    // Each row asks for its own file by its id, the UniqueKey it was uploaded under.
                    Req = System.Net.WebRequest.Create(URL + "?UniqueKey=" + Uri.EscapeDataString(rows[i]["id"].ToString()));
                    Req.Method = "GET";
                    Req.PreAuthenticate = false;
                    // Vars.ImageTimeout is in seconds and WebRequest.Timeout is in milliseconds,
                    // so 30 becomes 30000.
                    Req.Timeout = Vars.ImageTimeout * 1000;
                    Resp = (HttpWebResponse)Req.GetResponse();
                    // The local file is recreated before the content type is checked, so a failed
                    // reply leaves an empty file at that path.
                    if (File.Exists(FileName))
                        File.Delete(FileName);
                    stream = new FileStream(FileName, System.IO.FileMode.Create);
                    if (Resp.ContentType == "text/html")
                    {
                        StreamReader tRdr = new StreamReader(Resp.GetResponseStream());
                        message = tRdr.ReadToEnd();
                        // A reply of "ERROR:not found" produces the message "not found". Any other
                        // HTML body produces a generic message.
                        if (message.StartsWith("ERROR:"))
                            message = message.Substring(6);
                        else
                            message = "Unable to download file";
                        throw new ApplicationException(message);
                    }
                    else if (Resp.ContentType == "application/octet-stream")
                    {
                        writer = new BinaryWriter(stream);
                        reader = new BinaryReader(Resp.GetResponseStream());
                        byte[] b = reader.ReadBytes(4096);
                        int read = 0;
                        while (b.Length != 0)
                        {
                            read += b.Length;
                            writer.Write(b);
                            b = reader.ReadBytes(4096);
                        }
                        // ContentLength is -1 when the server sends no length, so such a download
                        // never counts as a success.
                        if (read == Resp.ContentLength)
                            DLWorked = true;
                        else
                            DLWorked = false;
                        FileSize = Resp.ContentLength;
                    }
                
                }
                catch (Exception E)
                {
                    message = E.Message;
                    DLWorked = false;
                }
                finally
                {
                    if (stream != null) stream.Close();
                    if (writer != null) writer.Close();
                    if (reader != null) reader.Close();
                    if (Resp != null) Resp.Close();
                }
                // A success clears the download flag, marks a local copy as present and records
                // the size. It also rehashes the downloaded file, so a later UploadAsync of the
                // same content is recognised as unchanged.
                if (!DLWorked)
                    GenLib.Utils.Log.Add(message, "File Download");
                else lock (_dataSetLock)
                {
                    rows[i]["download"] = (false).ToString();
                    rows[i]["havelocalcopy"] = (true).ToString();
                    rows[i]["size"] = FileSize.ToString();
                    rows[i]["filecrc"] = General.GenerateHash(rows[i]["filename"].ToString());
                    StoreDataSet();
                }
            }

        }

        /// <summary>
        /// Called by FileQueue when an upload finishes. It clears upload and nextaction on the
        /// first row with that id and saves, so a queue rebuilt after a restart does not send the
        /// file again.
        /// </summary>
        private void UploadFinished(string ID)
        {
            lock (_dataSetLock)
            {
                DataRow[] rows = DataSet.Tables["Files"].Select("id='" + ID + "'");
                if (rows != null && rows.Length > 0)
                {
                    rows[0]["upload"] = (false).ToString();
                    rows[0]["nextaction"] = "";
                    StoreDataSet();
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the live register rows whose JobNo equals jobnum, or null if the table is
        /// absent. An empty array means there are no matches.
        /// </summary>
        public DataRow[] GetDataByJobNum(string jobnum)
        {
            lock (_dataSetLock)
            {
                DataTable dt = DataSet.Tables["Files"];
                if (dt == null)
                    return null;
                return dt.Select("JobNo='" + jobnum + "'");
            }
        }

        /// <summary>
        /// Builds one Photo per row of the job, using its added time and stored path. It returns an
        /// empty list when there are no rows or no table.
        /// </summary>
        public List<GenLib.Camera.Photo> GetPhotoByJobNum(string jobnum)
        {
            List<GenLib.Camera.Photo> ori = new List<GenLib.Camera.Photo>();
              System.Data.DataRow[] d = this.GetDataByJobNum(jobnum);
            if (d != null)
            {
                foreach (System.Data.DataRow item in d)
                {
                    string path = item["filename"].ToString();
                    GenLib.Camera.Photo p = new GenLib.Camera.Photo(Convert.ToDateTime(item["datetimeadded"]),null);
                    p.Filename = path;
                    ori.Add(p);
                }
            }
            return ori;
        }
    }
}
