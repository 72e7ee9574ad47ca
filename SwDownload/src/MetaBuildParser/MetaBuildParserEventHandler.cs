/*
 * Has the same signature as SwDownloadEventHandler, but is a distinct delegate type, so neither
 * converts implicitly to the other.
 */
namespace MetaBuildParser
{
    public delegate void MetaBuildParserEventHandler(object sender, string information);
}
