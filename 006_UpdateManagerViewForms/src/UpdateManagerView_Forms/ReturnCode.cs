/*
 * Groups the integer return codes the application uses; Error is negative and Ok is zero.
 */
namespace UpdateManagerView_Forms
{
    public static class ReturnCode
    {
        public const int Error = -1;
        public const int Ok = 0;
        public const int NewVersion = 3;
        public const int AlreadyRunning = 1001;
    }
}
