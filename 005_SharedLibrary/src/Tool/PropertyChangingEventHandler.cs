/*
 * Handler signature taking a sender object and a PropertyChangingEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
