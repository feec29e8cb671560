/*
 * Turns map positions into street addresses and addresses into positions, and names the closest
 * street to a point. It uses one long-lived mvGNAF for address work and one mvSpatial for hit
 * tests, both allocated from the map app passed to the constructor. Synchronous calls take the
 * matching lock, start a native query, and block up to m_defaultTimeOut milliseconds for it to
 * finish, so two threads cannot interleave a query with another thread's result read on the same
 * object. Asynchronous calls allocate a fresh mvGNAF per request, and OnGNAFReadyStatus posts its
 * result to the synchronization context captured at construction, then frees that object. Native
 * errors are logged and show up as null or default results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GenLib.Utils;
using Cydelio;
using Log = GenLib.Utils.Log;

namespace Dalvaria.Mapping
{
    public class AddressFinder : IDisposable
    {
        private static string LogSource = "AddressFinder";

        /// <summary>
        /// Dispose never touches this; the caller that passed it in keeps ownership.
        /// </summary>
        private mvMapApp m_mapApp = null;
        private mvSpatial m_spatial = null;
        private mvGNAF m_gnaf = null;
        /// <summary>
        /// Separate locks let an address lookup and a street hit test run at the same time, since
        /// they use different native objects.
        /// </summary>
        private readonly object m_spatialLocker = new object();
        private readonly object m_gnafLocker = new object();
        /// <summary>
        /// Captured on the constructing thread (a default, thread-pool context when it has none);
        /// async results are posted here, so callbacks run off the native notification thread.
        /// </summary>
        private SynchronizationContext m_context;
        /// <summary>
        /// The callback of each pending async request, by its native query.
        /// </summary>
        private readonly Dictionary<mvGNAF, FindAddressCallback> m_pendingCallbacks =
            new Dictionary<mvGNAF, FindAddressCallback>();
        /// <summary>
        /// Search radius in metres used by Find(mvLatLongPos).
        /// </summary>
        private int m_defaultMaxDistMetres = 500;
        /// <summary>
        /// Milliseconds each synchronous query waits for the native side before giving up and
        /// returning null.
        /// </summary>
        private int m_defaultTimeOut = 1000;
        private bool m_isDisposed = false;

        /// <summary>
        /// Data source IDs searched by FindStreetNameOnly, passed as they stand to the native hit
        /// test.
        /// </summary>
        private static readonly int[] m_hitTestDataSourceIds =
            new int[] { 666, 669, 667, 668 };

        public AddressFinder(mvMapApp mapApp)
        {
            m_mapApp = mapApp;
            m_gnaf = m_mapApp.AllocateGNAF();
            m_spatial = m_mapApp.AllocateSpatial();
            m_context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        private AddressFinder() { }

        /// <summary>
        /// Frees a per-request mvGNAF, logging instead of throwing so the ready handler's finally
        /// block always completes.
        /// </summary>
        private void DisposeGnafSafely(mvGNAF gnaf)
        {
            try
            {
                if (gnaf != null)
                    gnaf.Dispose();
            }
            catch (Exception ex)
            {
                Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
            }
        }
		//could be empty
		public mvAddressMatch Parse(string addr)
		{
			EnsureNotDisposed();

			// Starts as a default match, so a parse that throws still returns a value and never
			// null.
			mvAddressMatch res = new mvAddressMatch();
			lock (m_gnafLocker)
			{
				try
				{
					res = m_gnaf.ParseAddress(addr);
				}
				catch (Exception ex)
				{
					Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
				}
			}
			return res;
		}

		/// <summary>
		/// Projects each match to its oPt in input order; an empty list gives an empty list.
		/// </summary>
		public static List<mvLatLongPos> GetLatLongFromAddress(List<mvAddressMatch> addr)
		{
			List<mvLatLongPos> res = new List<mvLatLongPos>();
			foreach (mvAddressMatch address in addr)
			{
				res.Add(address.oPt);
			}
			return res;
		}

		public mvAddressMatch[] Find(mvLatLongPos pos)
		{
			EnsureNotDisposed();

			mvAddressMatch[] addr = null;
			lock (m_gnafLocker)
			{
				try
				{
					// Passes an empty street name, whereas the async overload forwards the
					// caller's street name and radius.
					m_gnaf.LatLongToAddress(pos, String.Empty, m_defaultMaxDistMetres);
					// False on timeout, leaving addr null.
					if (m_gnaf.WaitForReady(m_defaultTimeOut))
					{
						addr = m_gnaf.GetResult();
					}
				}
                catch (Exception ex)
                {
                    Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
                }
			}
			return addr;
		}

        public mvAddressMatch[] Find(string address, System.Nullable<mvLatLongPos> pos, bool exactMatch)
        {
            EnsureNotDisposed();

            mvAddressMatch[] addr = null;
            lock (m_gnafLocker)
            {
                try
                {
                    // Splits the free text into number, street name, street type, locality and
                    // state, which GetMatches takes as separate arguments.
                    mvAddressMatch match = m_gnaf.ParseAddress(address);
                    // Exact requests pass 100 and true; others pass 90 and false. A null pos is
                    // replaced by a default mvLatLongPos.
                    m_gnaf.GetMatches(match.sNumber, match.sStreetName, match.sStreetType,
                                      match.sLocality, match.sState,
                                      exactMatch ? 100 : 90, exactMatch,
                                      pos ?? new mvLatLongPos());
                    if (m_gnaf.WaitForReady(m_defaultTimeOut))
                    {
                        addr = m_gnaf.GetResult();
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
                }
            }
            return addr;
        }

        public void FindAsyn(mvLatLongPos pos, string streetname, int maxDistMetres, FindAddressCallback callback)
        {
            EnsureNotDisposed();

            // Checked before any native allocation, so a missing callback fails fast with nothing
            // subscribed.
            if (callback == null)
                throw new ArgumentNullException("callback");

            mvGNAF gnaf = null;
            try
            {
                // Each request gets its own mvGNAF, so it never touches m_gnaf or its lock; the
                // ready handler unsubscribes and disposes it.
                gnaf = m_mapApp.AllocateGNAF(); // when call GetResult() to get the ADDRESS, it'll call gnaf.Dispose()
                lock (m_pendingCallbacks) m_pendingCallbacks[gnaf] = callback;
                // Subscribed before the query starts, so the ready notification cannot fire before
                // a handler is attached.
                gnaf.ReadyStatus += new EventHandler(OnGNAFReadyStatus);
                gnaf.LatLongToAddress(pos, streetname, maxDistMetres);
            }
            catch (Exception ex)
            {
                GenLib.Utils.Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
                if (gnaf != null)
                {
                    lock (m_pendingCallbacks) m_pendingCallbacks.Remove(gnaf);
                    gnaf.ReadyStatus -= new EventHandler(OnGNAFReadyStatus);
                    DisposeGnafSafely(gnaf);
                }
            }
        }

        public void FindAsyn(string address, System.Nullable<mvLatLongPos> pos, bool exactMatch, FindAddressCallback callback)
        {
            EnsureNotDisposed();

            if (callback == null)
                throw new ArgumentNullException("callback");

            mvGNAF gnaf = null;
            try
            {
                gnaf = m_mapApp.AllocateGNAF(); // when complete, it'll call gnaf.Dispose()
                lock (m_pendingCallbacks) m_pendingCallbacks[gnaf] = callback;
                gnaf.ReadyStatus += new EventHandler(OnGNAFReadyStatus);

                mvAddressMatch match = gnaf.ParseAddress(address);
                gnaf.GetMatches(match.sNumber, match.sStreetName, match.sStreetType,
                                match.sLocality, match.sState,
                                exactMatch ? 100 : 90, exactMatch,
                                pos ?? new mvLatLongPos());
            }
            catch (Exception ex)
            {
                Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
                if (gnaf != null)
                {
                    lock (m_pendingCallbacks) m_pendingCallbacks.Remove(gnaf);
                    gnaf.ReadyStatus -= new EventHandler(OnGNAFReadyStatus);
                    DisposeGnafSafely(gnaf);
                }
            }
        }

        public void FindAsyn(string address, System.Nullable<mvLatLongPos> pos, FindAddressCallback callback)
        {
            // Defaults to non-exact matching.
            FindAsyn(address, pos, false, callback);
        }

        private void OnGNAFReadyStatus(object sender, EventArgs e)
        {
            mvGNAF gnaf = sender as mvGNAF;
            if (gnaf == null) return;

            FindAddressCallback callback;
            lock (m_pendingCallbacks)
            {
                if (m_pendingCallbacks.TryGetValue(gnaf, out callback))
                    m_pendingCallbacks.Remove(gnaf);
            }

            try
            {
                mvAddressMatch[] addr = gnaf.GetResult();
                // Null results are dropped silently, so the callback only ever receives a non-null
                // array.
                if (addr != null && callback != null)
                {
                    // Post returns at once, so the native notification thread is not held while
                    // the callback runs later on the captured context.
                    m_context.Post(delegate(Object state) // context thread safe
                    {
                        callback((mvAddressMatch[])state);
                    }, addr);
                }
            }
            catch (Exception ex)
            {
                GenLib.Utils.Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
            }
            finally
            {
                // Runs whether or not GetResult threw, so each per-request object is always
                // unsubscribed and released.
                gnaf.ReadyStatus -= new EventHandler(OnGNAFReadyStatus);
                DisposeGnafSafely(gnaf);
            }
        }

        public string FindStreetNameOnly(mvLatLongPos pos)
        {
            EnsureNotDisposed();

            mvLatLongPos ignored;
            return FindStreetNameOnly(pos, out ignored);
        }

        public string FindStreetNameOnly(mvLatLongPos pos, out mvLatLongPos nearestCenterLine)
        {
            EnsureNotDisposed();

            string name = null;
            lock (m_spatialLocker)
            {
                // Assigned before the try, so the out value is set on every path, including a
                // timeout or an exception.
                nearestCenterLine = mvLatLongPos.Empty;
                try
                {
                    // Searches within 20 metres of pos, asking for only the single closest entity
                    // overall and for intersection points, so oIntersectPt is filled in.
                    m_spatial.HitTest(pos, 20, m_hitTestDataSourceIds, true, true, true);
                    if (m_spatial.WaitForReady(m_defaultTimeOut))
                    {
                        mvHitTest[] hittest = m_spatial.GetHitTestResult();
                        // Takes the first hit with a non-empty label. With no hits, name stays
                        // null; if every label is empty, the last empty label is returned and
                        // nearestCenterLine stays Empty.
                        for (int i = 0; i < hittest.Length; i++)
                        {
                            name = hittest[i].sLabel;
                            if (!String.IsNullOrEmpty(name))
                            {
                                nearestCenterLine = hittest[i].oIntersectPt;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
                }
            }
            return name;
        }

        public delegate void FindAddressCallback(mvAddressMatch[] result);

        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        private void EnsureNotDisposed()
        {
            if (m_isDisposed)
                throw new ObjectDisposedException("AddressFinder");
        }

        public void Dispose()
        {
            // Setting the flag first makes repeat calls no-ops, and every public method throws
            // ObjectDisposedException from then on.
            if (m_isDisposed) return;
            m_isDisposed = true;

            try
            {
                //unmanaged code
                if (m_spatial != null)
                {
                    Log.Add("Disposing m_spatial...", LogSource);
                    m_spatial.Dispose();
                }

                if (m_gnaf != null)
                {
                    // Can't rely on GarbageCollector
                    // The Garbage Collector collects atomic garbage (garbage with no references). Because your object references another managed object (through the event handler), your configuration cannot be garbage collected.
                    Log.Add("Disposing m_gnaf...", LogSource);
                    m_gnaf.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Add(String.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
            }
            Log.Add(String.Format("Disposed."), LogSource);
        }
    }
}
