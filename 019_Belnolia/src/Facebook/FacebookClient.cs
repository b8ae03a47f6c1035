/*
 * Delegate types for handlers of open-read and open-write completion events.
 */
using System.Net;

namespace Facebook
{
    internal delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);
    internal delegate void OpenWriteCompletedEventHandler(object sender, OpenWriteCompletedEventArgs e);
}
