using System.ServiceProcess;

namespace SaveArchivedVideo
{
    /// <summary>
    /// Hosts the single Windows service of this process.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new ixriRio_ArchivedVideo()
            };
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
