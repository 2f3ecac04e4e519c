/*
 * Runs an external API server for tests on a free loopback port with a fresh temp documents
 * folder, returning from the constructor only once the server answers HTTP; Dispose kills the
 * process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PriraTor.Connectors.ZenviNix.Tests
{
	// Starts the stand-in ZenviNix Web API server (stubs/ZenviNixApi) on a free loopback port, with its own key and Documents folder.
	public class ServerFixture : IDisposable
	{
		public const string API_KEY = "test-key";

		private readonly Process _server;

		public ServerFixture()
		{
			// Port 0 lets the OS pick an unused port, which is read back and released for the
			// server to bind.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ServiceUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
			listener.Stop();
			DocumentsFolder = Path.Combine(Path.GetTempPath(), "zenvinix-tests-" + Guid.NewGuid().ToString("N"));

			var output_folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
			var root = output_folder;
			// Walks up until a folder has stubs; if none does, root becomes null and this throws.
			while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
			{
				root = root.Parent;
			}
			// Takes the server from the same configuration folder as the test build.
			var server_path = Path.Combine(root.FullName, "stubs", "ZenviNixApi", "bin", output_folder.Parent.Name, "net10.0", "ZenviNixApi.dll");

			_server = Process.Start(new ProcessStartInfo("dotnet", $"\"{server_path}\" --urls {ServiceUrl} --ApiKey {API_KEY} --Documents \"{DocumentsFolder}\" --Logging:LogLevel:Default=Warning") { UseShellExecute = false });

			for (var attempt = 0; ; attempt++)
			{
				try
				{
					new WebClient().DownloadString(ServiceUrl + "api/v1/divisions");
					break;
				}
				catch (WebException ex) when (ex.Response != null)
				{
					break;
				}
				catch (WebException) when (attempt < 100)
				{
					Thread.Sleep(300);
				}
			}
		}

		public string ServiceUrl { get; }

		public string DocumentsFolder { get; }

		public void Dispose()
		{
			_server.Kill();
			Directory.Delete(DocumentsFolder, true);
		}
	}
}
