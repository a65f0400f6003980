/*
 * Handler signature taking a sender object and a PropertyChangingCancelEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void PropertyChangingCancelEventHandler(object sender, PropertyChangingCancelEventArgs e);
}
