using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>stubs/Servers (built with the tests) running on a free loopback port; keeps what it prints.</summary>
public sealed class CompileServer : IDisposable
{
	public readonly string url;
	readonly Process process;
	readonly StringBuilder output = new StringBuilder();

	public CompileServer()
	{
		int port = FreePort();
		url = "http://127.0.0.1:" + port;
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Servers.dll") + "\" " + port);
		start.RedirectStandardOutput = true;
		process = Process.Start(start);
		process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		Assert.True(SpinWait.SpinUntil(() => Output.Contains("listening"), 10000), "the server did not start");
	}

	/// <summary>A loopback port nothing listens on (so also an address where no server answers).</summary>
	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public string Output { get { lock (output) return output.ToString(); } }

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}
