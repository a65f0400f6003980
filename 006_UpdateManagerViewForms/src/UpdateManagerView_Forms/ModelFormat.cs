namespace UpdateManagerView_Forms
{
    /// <summary>
    /// Values handed to UpdateManagerController.FillModel after a check: Refresh is the category
    /// level the fill starts at, Fusion the row argument.
    /// </summary>
    public static class ModelFormat
    {
        public const int Refresh = 0;
        public const int Fusion = 0;
    }
}
