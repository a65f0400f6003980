/*
 * Handler signature taking a sender object and an LPropertyChangingEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void LPropertyChangingEventHandler(object sender, LPropertyChangingEventArgs e);
}
