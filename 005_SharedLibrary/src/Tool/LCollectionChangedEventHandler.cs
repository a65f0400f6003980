/*
 * Handler signature taking a sender object and an LCollectionChangedEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void LCollectionChangedEventHandler(object sender, LCollectionChangedEventArgs e);
}
