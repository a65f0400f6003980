/*
 * Row data for one updatable file: a name translation key, status, version, severity, a size kept
 * as text and a user check flag. New products start checked.
 */
using UpdateManager.DataModel;

namespace UpdateManagerView_Forms
{
	public class Product
	{
		public bool Checked { get; set; }

		public string FileId { get; private set; }

		public string NameTranslationEntityId { get; private set; }

		public UpdateStatus Status { get; set; }

		public string Version { get; private set; }

		public UpdateSeverity Severity { get; set; }

		public string FileSize { get; private set; }

		public Product( string fileId, string name, UpdateStatus status, string version, UpdateSeverity severity, string fileSize )
		{
			Checked = true;
			FileId = fileId;
			NameTranslationEntityId = name;
			Status = status;
			Version = version;
			Severity = severity;
			FileSize = fileSize;
		}

		/// <summary>
		/// Any status other than Actual counts as an available update; only such rows show a check
		/// box in the product tree view.
		/// </summary>
		public bool IsUpdateAvailable
		{
			get
			{
				return Status != UpdateStatus.Actual;
			}
		}
	}
}
