using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KBpPreveBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server under Mono on a free loopback port.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly string Puerto = PuertoLibre();
        Process proceso;

        public ServidorFixture()
        {
            Iniciar();
        }

        public static string PuertoLibre()
        {
            // Port 0 lets the system pick an unused loopback port; it is freed again at once, so
            // nothing holds it until the server binds it.
            TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto.ToString();
        }

        public void Iniciar()
        {
            string raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "KBpPreveBD.slnx")))
            {
                raiz = Path.GetDirectoryName(raiz);
            }
            string programa = Path.Combine(raiz, "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", programa + " " + Puerto) { RedirectStandardOutput = true });
            // The server prints this line only after its host opens, so the read waits until
            // connections are taken; null means the process ended first.
            string linea = proceso.StandardOutput.ReadLine();
            if (linea == null || !linea.Contains("escuchando"))
            {
                throw new InvalidOperationException("El servidor no inició: " + linea);
            }
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
