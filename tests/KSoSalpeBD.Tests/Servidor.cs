using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KSoSalpeBD.Tests
{
    // Inicia con mono el servidor sustituto (stubs/KSoSalpeWCF) en un puerto local, con el certificado que deja
    // stubs/KSoSalpeWCF/certificado.sh, y lo termina.
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        private Process proceso;

        public Servidor()
        {
            // Port 0 lets the OS pick a free loopback port. It is released at once so the stub can
            // bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // The configuration is the parent of the output folder. For example, bin/Debug/X/
            // gives Debug.
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // Five levels up from tests/KSoSalpeBD.Tests/bin/Debug/X is the repository root.
            string carpeta = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KSoSalpeWCF");
            string exe = Path.Combine(carpeta, "bin", configuracion, "net48/KSoSalpeWCF.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto + " " + Path.Combine(carpeta, "localhost.pfx")) { RedirectStandardOutput = true });
            ManualResetEventSlim escuchando = new ManualResetEventSlim();
            // The stub prints "Escuchando" only after the host is open and the public port
            // listens.
            proceso.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Escuchando")) { escuchando.Set(); } };
            proceso.BeginOutputReadLine();
            if (!escuchando.Wait(TimeSpan.FromSeconds(20))) { throw new TimeoutException("el servidor no escucha"); }
        }

        public void Dispose()
        {
            proceso.Kill();
            // Wait for the process to exit so the port is free before Iniciar reuses it.
            proceso.WaitForExit();
        }
    }
}
