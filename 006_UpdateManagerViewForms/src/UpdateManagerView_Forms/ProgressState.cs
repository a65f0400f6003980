/*
 * Enumerates progress stages, from none through pending, downloading and installing, to error.
 */
namespace UpdateManagerView_Forms
{
    public enum ProgressState
    {
        None,
        UpdatePending,
        Updating,
        DownloadPending,
        Downloading,
        Installing,
        Error
    }
}
