using System;
using System.Threading;

namespace DALDARA.EnergyUsageManager
{
    /// <Class>
    /// Name:Program
    /// Description:
    /// Starts the DALDARA Data Service; a line or the end of standard input stops it.
    /// </Class>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Start() ends by aborting its own thread.
            Thread startThread = new Thread(new ThreadStart(HostApplication.Start));
            startThread.Start();
            // Join waits for Start's thread to end before the console is read.
            startThread.Join();

            // This returns null at the end of input.
            Console.ReadLine();
            HostApplication.Stop(false);
        }
    }
}
