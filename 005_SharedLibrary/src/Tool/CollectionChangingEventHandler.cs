/*
 * Handler signature taking a sender object and a CollectionChangingEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void CollectionChangingEventHandler(object sender, CollectionChangingEventArgs e);
}
