// Starts the stand-in phone: dotnet run --project stubs/Phone [-- DATA_DIR]. Without WDS_API_HOST
// it starts the Web API replacement on a free loopback port and points the app at it.
using System;
using System.IO;
using WebApi;

namespace StandInPhone
{
    public static class Program
    {
        public static void Main(string[] _args)
        {
            string dataDir = _args.Length > 0 ? _args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "inventory-phone");
            WebApiServer server = null;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WDS_API_HOST")))
            {
                server = WebApiServer.StartOnFreePort();
                Environment.SetEnvironmentVariable("WDS_API_HOST", server.Url);
            }

            Console.WriteLine("Phone data in " + dataDir + "; Web API at " + Environment.GetEnvironmentVariable("WDS_API_HOST"));
            using (var phone = new Phone(dataDir))
            {
                Console.Write(phone.Screen());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim() != "")
                    {
                        Console.WriteLine("> " + line.Trim());
                        Console.Write(phone.Do(line));
                    }
                }
            }
            server?.Dispose();
        }
    }
}
