/*
 * Declares a delegate type for handlers that receive a sender object and a text message.
 */
namespace SwDownload
{
    public delegate void SwDownloadEventHandler(object sender, string information);
}
