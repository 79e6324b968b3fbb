/*
 * Shared helpers for the tests: fresh temp folders and a small HTTP server on the loopback address
 * that serves files from a folder. TestServer picks a free port, starts listening, and answers
 * requests on a background loop until Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// Die Tests setzen Umgebungsvariablen und statische Pfade und schreiben dasselbe Log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZallaVo.Installer.Tests
{
    internal static class Hilfe
    {
        internal static string TempOrdner()
        {
            // A random name under ZallaVo_Tests gives every call its own empty folder; nothing
            // here deletes it.
            string ordner = Path.Combine(Path.GetTempPath(), "ZallaVo_Tests", Path.GetRandomFileName());
            Directory.CreateDirectory(ordner);
            return ordner;
        }
    }

    /// <summary>
    /// Ein Update-Server auf 127.0.0.1, der die Dateien eines Ordners ausliefert.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _ordner;

        internal string Url { get; }

        internal TestServer(string ordner)
        {
            _ordner = ordner;
            // Binding port 0 lets the OS choose a free port; the listener is stopped again so
            // HttpListener can take that port.
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();

            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Bedienen);
        }

        private async Task Bedienen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                // loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                // The URL path maps to a file below _ordner, e.g. /2025/2025.xml becomes
                // 2025/2025.xml under it.
                string datei = Path.Combine(_ordner, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (!File.Exists(datei))
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] inhalt = File.ReadAllBytes(datei);
                    context.Response.ContentLength64 = inhalt.Length;
                    // HEAD requests get the length header only, without a body.
                    if (context.Request.HttpMethod != "HEAD")
                        await context.Response.OutputStream.WriteAsync(inhalt, 0, inhalt.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
