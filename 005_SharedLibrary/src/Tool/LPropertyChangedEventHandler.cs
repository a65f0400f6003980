/*
 * Handler signature taking a sender object and an LPropertyChangedEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void LPropertyChangedEventHandler(object sender, LPropertyChangedEventArgs e);
}
