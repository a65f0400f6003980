/*
 * Handler signature taking a sender object and a CollectionChangedEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void CollectionChangedEventHandler(object sender, CollectionChangedEventArgs e);
}
