/*
 * Runs the built PackingApi.dll under dotnet on a loopback port, points RestClient at it and waits
 * until that port accepts connections. ColecaoDoServidor binds this fixture to the "Servidor"
 * collection; xUnit builds it once for that collection and disposes it afterwards, which kills the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WebserviceClients.Rest;
using Xunit;

namespace MiteZo.Tests
{
    /// <summary>
    /// Starts the server stand-in (stubs/PackingApi, built with the solution) on a free port of
    /// 127.0.0.1 and points RestClient at it. One server serves the whole run: the caches and the
    /// session load once, as in the program.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        private readonly Process processo;

        public Servidor()
        {
            var raiz = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "MiteZo.sln")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd(Path.DirectorySeparatorChar));
            // Of the PackingApi.dll files under the build output, the most recently written one is
            // used.
            var dll = Directory.GetFiles(Path.Combine(raiz, "stubs", "PackingApi", "bin"), "PackingApi.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            // Port 0 lets the system choose a free port. The listener stops at once so the server
            // can bind that port.
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            var porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();

            var endereco = $"http://127.0.0.1:{porta}";
            var inicio = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {endereco}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            processo = Process.Start(inicio);
            // The empty handlers keep the redirected output and error drained, so the child never
            // blocks on a full pipe.
            processo.OutputDataReceived += (s, e) => { };
            processo.ErrorDataReceived += (s, e) => { };
            processo.BeginOutputReadLine();
            processo.BeginErrorReadLine();

            RestClient.EnderecoDoServidor = endereco;
            // Retries the connection every 200 ms. After 100 retries, or once the process exits,
            // the filter stops matching and the SocketException propagates.
            for (var tentativa = 0; ; tentativa++)
            {
                try
                {
                    using (var cliente = new TcpClient("127.0.0.1", porta))
                        return;
                }
                catch (SocketException) when (tentativa < 100 && !processo.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            if (!processo.HasExited)
                processo.Kill();
        }
    }

    [CollectionDefinition("Servidor")]
    public class ColecaoDoServidor : ICollectionFixture<Servidor>
    {
    }
}
