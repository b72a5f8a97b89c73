// Replacement of the modernhttpclient package's NativeMessageHandler, which no registry here
// serves: the framework's HttpClientHandler does the HTTP.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
