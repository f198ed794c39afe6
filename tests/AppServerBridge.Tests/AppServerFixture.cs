/*
 * Starts the AppServer executable under mono as a child process on a free loopback port and
 * collects its standard output line by line into a shared list, so callers can wait for a given
 * line. The constructor picks the port and starts the first process. Reiniciar kills that process
 * and starts another on the same port, and Dispose kills the current one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AppServerBridge.Tests
{
    /// <summary>Runs the stand-in application server under mono on a free local port.</summary>
    public class AppServerFixture : IDisposable
    {
        public const string Usuario = "admin";
        public const string Clave = "secreto";

        readonly List<string> salida = new List<string>();
        Process proceso;

        public AppServerFixture()
        {
            // Port 0 makes the system choose a free port. The listener is stopped so the server
            // can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Iniciar();
        }

        public int Puerto { get; private set; }

        void Iniciar()
        {
            // The list is cleared so a restart waits for the new process's own ready line, not the
            // one already printed.
            lock (salida)
                salida.Clear();

            proceso = new Process();
            proceso.StartInfo = new ProcessStartInfo("mono", "AppServer/AppServer.exe " + Puerto + " " + Usuario + " " + Clave);
            proceso.StartInfo.WorkingDirectory = AppContext.BaseDirectory;
            proceso.StartInfo.RedirectStandardOutput = true;
            proceso.OutputDataReceived += (sender, e) =>
            {
                lock (salida)
                {
                    salida.Add(e.Data);
                    // Wakes EsperarLinea, which then rechecks the whole list.
                    Monitor.PulseAll(salida);
                }
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            EsperarLinea("AppServer escuchando en net.tcp://localhost:" + Puerto + "/IAppServerService");
        }

        /// <summary>Waits until the stand-in prints the line.</summary>
        public void EsperarLinea(string linea)
        {
            lock (salida)
            {
                while (!salida.Contains(linea))
                {
                    // Wait releases the lock while it waits. If 30 seconds pass with no new output
                    // line, the call fails.
                    if (!Monitor.Wait(salida, TimeSpan.FromSeconds(30)))
                        throw new TimeoutException("The stand-in did not print: " + linea);
                }
            }
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
