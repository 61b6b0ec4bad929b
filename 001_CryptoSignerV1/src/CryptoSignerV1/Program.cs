/*
 * Runs a single-instance desktop app that hosts the signing Web API on localhost port 3001 for as
 * long as its main window is open.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Owin.Hosting;

namespace CryptoSignerV1
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (var mutex = new Mutex(false, @"ZALVANOR CryptoSigner"))
            {
                // WaitOne with a zero timeout tests the named mutex without blocking; false means
                // another process already owns it.
                bool isAnotherInstanceOpen = !mutex.WaitOne(TimeSpan.Zero);
                if (isAnotherInstanceOpen)
                {
                    Console.WriteLine("Only one instance of this app is allowed.");
                    return;
                }

                string baseAddress = "http://localhost:3001";
                // The OWIN host is disposed only after Application.Run returns, when the main
                // window closes.
                using (WebApp.Start<Startup>(baseAddress))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainWindow());

                    // The mutex stays owned by this thread until shutdown, and must be released by
                    // the thread that acquired it.
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
