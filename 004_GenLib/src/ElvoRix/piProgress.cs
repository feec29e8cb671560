/*
 * Runs a progress window on its own thread with its own message loop, so the bar keeps repainting
 * while the calling thread works. The first access to the form starts that thread, which builds
 * the form, signals an event and enters Application.Run; the caller blocks on the event until the
 * form exists. The setters store their values in static fields, then Invoke a preset handler that
 * copies them onto the form on its own thread. Show must come before Finish, which re-enables and
 * releases the parent that Show disabled.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace GenLib.ElvoRix
{
  using GenLib.Forms;

  public class piProgress
  {
    private static fWCEProgress _fWCEProgress = null;

    private static int _BarMax = 0;
    private static string _Title = "";
    private static int _Position = 0;
    private static string _Message = "";
    /// <summary>
    /// Signalled by CreateProgress once the form object exists; it resets automatically, so each
    /// new form thread releases one waiter.
    /// </summary>
    private static AutoResetEvent CreatedForm = new AutoResetEvent(false);
    private static Thread ProgressThread = null;
    private static Form Parent = null;

    /// <summary>
    /// These handlers are built once and read the static fields when invoked, so each field must be
    /// written before its Invoke.
    /// </summary>
    private static EventHandler Show_Invoke = new EventHandler(Show_Invoke_WCE);
    public static EventHandler Set_BarMax = new EventHandler(Set_BarMax_WCE);
    public static EventHandler Set_Position = new EventHandler(Set_Position_WCE);
    public static EventHandler Set_Message = new EventHandler(Set_Message_WCE);
    public static EventHandler Set_Increment = new EventHandler(Set_Increment_WCE);
    public static EventHandler Finish_Invoke = new EventHandler(Finish_WCE);

    public static void Show(string psTitle, int piBarMax, Form pfParent)
    {
      // The parent is disabled so it takes no input while the progress shows, and Refresh repaints
      // it in that state at once.
      pfParent.Enabled = false;
      pfParent.Refresh();

      Parent = pfParent;
      _Title = psTitle;
      _BarMax = piBarMax;
      _Position = 0;
      fWCEProgress progressForm = WCEProgressForm;

      fWCEProgress.CreatedForm.WaitOne(); // Let progress be created
      progressForm.Invoke(Show_Invoke);
      WCEProgressForm.BringToFront();
    }

    private static void Show_Invoke_WCE(object sender, EventArgs e)
    {
      WCEProgressForm.Title = _Title;
      WCEProgressForm.BarMax = _BarMax;
      WCEProgressForm.Position = _Position;
      if (!WCEProgressForm.Visible)
        WCEProgressForm.Show();
      WCEProgressForm.BringToFront();
    }

    public static void CreateProgress()
    {
      _fWCEProgress = new fWCEProgress();
      CreatedForm.Set(); // Progress created so signal it
      // Blocks this worker thread in the form's message loop until the form closes.
      Application.Run(_fWCEProgress);
    }

    public static int BarMax
    {
      get
      {
        return _BarMax;
      }
      set
      {
        _BarMax = value;
        WCEProgressForm.Invoke(Set_BarMax);
      }
    }

    public static void Set_BarMax_WCE(object sender, EventArgs e)
    {
      WCEProgressForm.BarMax = _BarMax;
    }

    private static fWCEProgress WCEProgressForm
    {
      get
      {
        // First use, or use after DestroyDialog, starts a new form thread and waits until
        // CreateProgress has assigned the form.
        if (_fWCEProgress == null)
        {
          ProgressThread = new Thread(new ThreadStart(CreateProgress));
          ProgressThread.Priority = ThreadPriority.Normal;
          ProgressThread.Start();
          CreatedForm.WaitOne(); // Let progress be created
        }
        return _fWCEProgress;
      }
      set { _fWCEProgress = value; }
    }

    public static int Position
    {
      get
      {
        return _Position;
      }
      set
      {
        _Position = value;
        WCEProgressForm.Invoke(Set_Position);
      }
    }

    public static void Set_Position_WCE(object sender, EventArgs e)
    {
      WCEProgressForm.Position = _Position;
    }

    public static string Message
    {
      set
      {
        _Message = value;
        WCEProgressForm.Invoke(Set_Message);
      }
    }

    public static void Set_Message_WCE(object sender, EventArgs e)
    {
      WCEProgressForm.Message = _Message;
    }

    public static void Increment(int addend)
    {
      // Adds to the stored position: at 3, Increment(2) shows 5. No clamping to BarMax happens
      // here.
      _Position += addend;
      WCEProgressForm.Invoke(Set_Increment);
    }

    public static void Set_Increment_WCE(object sender, EventArgs e)
    {
      WCEProgressForm.Position = _Position;
    }

    public static void Finish()
    {
      // Invoke runs synchronously, so the bar is full and hidden before the parent is re-enabled
      // and maximised. A preceding Show is required, because Parent is cleared here.
      WCEProgressForm.Invoke(Finish_Invoke);
      Parent.Enabled = true;
      Parent.WindowState = FormWindowState.Maximized;
      Parent.Refresh();
      Parent = null;
    }

    public static void Finish_WCE(object sender, EventArgs e)
    {
      // Jumps to BarMax so the bar shows as complete before the form hides.
      WCEProgressForm.Position = _BarMax;
      WCEProgressForm.Hide();
    }

    public static void DestroyDialog()
    {
      // Does nothing when no form exists. Otherwise the form is torn down on its own thread
      // through KillMe, disposed, and cleared, so the next access starts a fresh thread.
      if (_fWCEProgress == null)
        return;
      _fWCEProgress.Invoke(new EventHandler(_fWCEProgress.KillMe));
      _fWCEProgress.Dispose();
      _fWCEProgress = null;
    }

  }
}
