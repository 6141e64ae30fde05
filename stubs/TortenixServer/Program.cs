// Replacement of the Tortenix server: command line start. Arguments: --port N (0 = a free port),
// --data DIR (default: the Data folder beside the program), --state DIR (default: a new temp folder).
using System;
using System.Threading.Tasks;

namespace TortenixServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int port = 0;
            string data = null, state = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--state": state = args[i + 1]; break;
                    default: throw new ArgumentException("unknown argument " + args[i]);
                }
            }
            var host = await ServerHost.StartAsync(port, data, state);
            await host.WaitForShutdownAsync();
            await host.StopAsync();
        }
    }
}
