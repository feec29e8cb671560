/*
 * Progress of an application download: whatever downloads reports its progress through
 * UpdateProgress, and the download screen (fWCEDownload) shows it.
 */
namespace GenLib.ElvoRix
{
  public class piDownload
  {
    public delegate void UpdateProgressDelegate(int piProgress);

    public static event UpdateProgressDelegate UpdateProgress;
  }
}
