/*
 * Caps the thread pool from configuration, then either runs one archive pass directly with -run or
 * hands the service to the service control manager.
 */
using System.Configuration;
using System;
using System.ServiceProcess;
using System.Threading;

namespace FileArchiverSvc
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The default of 10 survives only if conversion throws; a missing MaxThreadCount
            // converts to 0 without throwing.
            int threadCount = 10;
            try
            {
                threadCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxThreadCount"]);
            }
            catch (Exception)
            {
                // Ignore configuration error
            }

            // Values below the processor count make this return false and leave the limits
            // unchanged; the result is not checked.
            ThreadPool.SetMaxThreads(threadCount, threadCount);

            if (args.Length > 0 && (String.Compare(args[0], "-run", true) == 0))
            {
                // Special debug mode that doesn't use the services framework.
                FileArchiverSvc fileArchiverSvc = new FileArchiverSvc();
                fileArchiverSvc.Archive();
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                    {
                        new FileArchiverSvc()
                    };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
