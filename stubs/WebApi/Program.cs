// Starts the Web API replacement by itself: dotnet run --project stubs/WebApi [-- URL]
using System;
using System.Threading;

namespace WebApi
{
    public static class Program
    {
        public static void Main(string[] _args)
        {
            using (var server = new WebApiServer(_args.Length > 0 ? _args[0] : "http://127.0.0.1:5080/"))
            {
                Console.WriteLine("Web API replacement on " + server.Url + " (live site wds_api/, test site api/wds_api/); Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
