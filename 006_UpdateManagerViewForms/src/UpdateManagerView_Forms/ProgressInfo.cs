/*
 * A named progress value and state, read from column 1 by the status cell.
 */
namespace UpdateManagerView_Forms
{
	public class ProgressInfo
	{
		public ProgressState State { get; set; }

		public string Name { get; set; }

		public float Progress { get; set; }
	}
}
