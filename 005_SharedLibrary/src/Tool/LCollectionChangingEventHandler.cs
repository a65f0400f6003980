/*
 * Handler signature taking a sender object and an LCollectionChangingEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void LCollectionChangingEventHandler(object sender, LCollectionChangingEventArgs e);
}
