/*
 * Starts two recorder servers on loopback ports, copies the ASDB data with its fixed ports swapped
 * for the servers' actual ports, and publishes the copy's path through the ASX_ASDB_FILE
 * environment variable. xUnit builds one instance for the "Recorder" collection before its tests
 * run and disposes it afterwards, which shuts both servers down.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Nx400Recorder;
using Xunit;

namespace Nx400.Tests
{
    /// <summary>
    /// Starts the stand-in recorders (NX400 and NX300) in-process on free loopback ports and points the
    /// ASDB data at them; every test class shares them through the "Recorder" collection.
    /// </summary>
    public sealed class RecorderFixture : IDisposable
    {
        public const int Nx400Id = 1;
        public const int Nx300Id = 2;

        public RecorderFixture()
        {
            Nx400 = new RecorderServer(FreePort(), FreePort(), Path.Combine(Directory.GetCurrentDirectory(), "Recorder.xml"));
            Nx300 = new RecorderServer(FreePort(), FreePort(), Path.Combine(Directory.GetCurrentDirectory(), "RecorderNX300.xml"));
            Nx400.Output = TextWriter.Null;
            Nx300.Output = TextWriter.Null;
            Nx400.Start();
            Nx300.Start();

            // Only quoted values such as "18080" are replaced; each fixed port maps to the
            // matching server's HTTP or FTP port.
            string asdb = File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "Data", "ASDB.xml"))
                .Replace("\"18080\"", "\"" + Nx400.HttpPort + "\"").Replace("\"18021\"", "\"" + Nx400.FtpPort + "\"")
                .Replace("\"18081\"", "\"" + Nx300.HttpPort + "\"").Replace("\"18022\"", "\"" + Nx300.FtpPort + "\"");
            // A GUID in the name gives each fixture instance its own temporary file.
            AsdbFile = Path.Combine(Path.GetTempPath(), "Nx400Tests-ASDB-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(AsdbFile, asdb);
            Environment.SetEnvironmentVariable("ASX_ASDB_FILE", AsdbFile);
        }

        public RecorderServer Nx400 { get; private set; }
        public RecorderServer Nx300 { get; private set; }
        public string AsdbFile { get; private set; }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port; stopping the listener frees it for the
            // server to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Nx400.Dispose();
            Nx300.Dispose();
        }
    }

    [CollectionDefinition("Recorder")]
    public class RecorderCollection : ICollectionFixture<RecorderFixture>
    {
    }
}
