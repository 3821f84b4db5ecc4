/*
 * Delegate signature for handlers receiving a sender and ResolvePlaceholderEventArgs.
 */
namespace MisaZo.Types
{
    public delegate void ResolvePlaceholderEventHandler(object sender, ResolvePlaceholderEventArgs e);
}
