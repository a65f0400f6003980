/*
 * Handler signature taking a sender object and an LPropertyChangingCancelEventArgs instance.
 */
namespace SharedLibrary.Tool
{
    public delegate void LPropertyChangingCancelEventHandler(object sender, LPropertyChangingCancelEventArgs e);
}
