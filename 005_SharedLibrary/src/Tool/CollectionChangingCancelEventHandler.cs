/*
 * Handler signature taking a sender object and a CollectionChangingCancelEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void CollectionChangingCancelEventHandler(object sender, CollectionChangingCancelEventArgs e);
}
