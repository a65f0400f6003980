/*
 * Holds an Updating flag set by callers and raises progress events: Begin sends Started with 0,
 * ReportProgress passes its value, End sends Done with 1 and Cancel sends Done with -1.
 */
using System;

namespace ZALRIVO.Common.Tables
{
  public class TableModelUpdateInfo
  {
    public bool Updating
    {
      get;
      set;
	}

	
    public event EventHandler<ProgressEventArgs> Started;

    public event EventHandler<ProgressEventArgs> Progress;

    public event EventHandler<ProgressEventArgs> Done;


    public void Begin(string text)
    {
      // The handler is copied to a local so an unsubscribe between the check and the call cannot
      // cause a null invocation.
      var e = this.Started;
      if (e != null)
      {
        e(this, new ProgressEventArgs(text, 0));
      }
    }


    public void ReportProgress(string text, double progress)
    {
      var e = this.Progress;
      if (e != null)
      {
        e(this, new ProgressEventArgs(text, progress));
      }
    }


    public void Cancel(string text)
    {
      var e = this.Done;
      if (e != null)
      {
        e(this, new ProgressEventArgs(text, -1));
      }
    }


    public void End(string text)
    {
      var e = this.Done;
      if (e != null)
      {
        e(this, new ProgressEventArgs(text, 1));
      }
    }
  }
}
