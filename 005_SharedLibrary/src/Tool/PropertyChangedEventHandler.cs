/*
 * Handler signature taking a sender object and a PropertyChangedEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
}
