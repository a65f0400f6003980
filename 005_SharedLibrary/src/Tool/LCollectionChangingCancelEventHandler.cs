/*
 * Handler signature taking a sender object and an LCollectionChangingCancelEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void LCollectionChangingCancelEventHandler(object sender, LCollectionChangingCancelEventArgs e);
}
