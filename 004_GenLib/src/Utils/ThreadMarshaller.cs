/*
 * Raises an event on the UI thread. The Windows Forms synchronization context is taken the first
 * time a call is made on a UI thread; until then an open form with a window handle is used. From
 * another thread the handler is posted (the call returns at once); on the UI thread itself, or
 * when there is no UI at all, the handler runs directly. A null handler does nothing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace GenLib.Utils
{
    public static class ThreadMarshaller
    {
        static readonly object s_lock = new object();
        static SynchronizationContext s_uiContext;
        static int s_uiThreadId = -1;

        public static void InvokeOnMainThread(EventHandler handler, object sender, EventArgs e)
        {
            if (handler == null) return;
            Dispatch(() => handler(sender, e));
        }

        public static void InvokeOnMainThread<T>(EventHandler<T> handler, object sender, T e)
        {
            if (handler == null) return;
            Dispatch(() => handler(sender, e));
        }

        static void Dispatch(Action action)
        {
            CaptureIfOnUiThread();

            SynchronizationContext context;
            int uiThreadId;
            lock (s_lock)
            {
                context = s_uiContext;
                uiThreadId = s_uiThreadId;
            }

            if (context == null)
            {
                if (!TryPostThroughOpenForm(action))
                {
                    action();
                }
                return;
            }

            if (Thread.CurrentThread.ManagedThreadId == uiThreadId)
            {
                action();
                return;
            }

            try
            {
                context.Post(_ => action(), null);
            }
            catch (Exception ex) when (ex is InvalidOperationException
                                       || ex is InvalidAsynchronousStateException
                                       || ex is ObjectDisposedException)
            {
                // The UI thread has gone (its window handles are destroyed): forget it and run
                // the handler here.
                lock (s_lock)
                {
                    if (ReferenceEquals(s_uiContext, context))
                    {
                        s_uiContext = null;
                        s_uiThreadId = -1;
                    }
                }
                action();
            }
        }

        /// <summary>
        /// Takes the current context when this thread runs Windows Forms. Other contexts (a
        /// test runner's, for example) are not UI threads and are left alone.
        /// </summary>
        static void CaptureIfOnUiThread()
        {
            if (s_uiContext != null) return;
            var current = SynchronizationContext.Current as WindowsFormsSynchronizationContext;
            if (current == null) return;
            lock (s_lock)
            {
                if (s_uiContext == null)
                {
                    s_uiContext = current;
                    s_uiThreadId = Thread.CurrentThread.ManagedThreadId;
                }
            }
        }

        static bool TryPostThroughOpenForm(Action action)
        {
            Form target = null;
            try
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f != null && f.IsHandleCreated && !f.IsDisposed && !f.Disposing)
                    {
                        target = f;
                        break;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The collection changed while it was read from this thread.
                return false;
            }
            if (target == null) return false;

            if (!target.InvokeRequired)
            {
                // Already on that form's thread.
                CaptureIfOnUiThread();
                action();
                return true;
            }

            try
            {
                target.BeginInvoke((MethodInvoker)(() =>
                {
                    CaptureIfOnUiThread();
                    action();
                }));
                return true;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
