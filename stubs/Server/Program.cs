// Stand-in for the seller's server: the console start, settings from the environment, runs until Ctrl-C or SIGTERM.
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZALNOZA.Server
{
    static class Program
    {
        static async Task Main()
        {
            var stopped = new TaskCompletionSource();
            void Stop(PosixSignalContext context)
            {
                context.Cancel = true;
                stopped.TrySetResult();
            }
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            await using var server = await SellerServer.StartAsync(ServerOptions.FromEnvironment());
            await stopped.Task;
        }
    }
}
