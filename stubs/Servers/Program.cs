// Stand-in for the compile server and the log server the app talks to (neither can be had here).
// One HTTP server on 127.0.0.1 at the port given on the command line:
//   GET  /          200 (the app's internet check)
//   POST /compile   form field "sketch" -> {"error":"null","firmware":"<Intel HEX>"}, or
//                   {"error":"<why>"} for an empty or missing sketch
//   POST /session   200; prints the form it got (the log server)
//   POST /log       200; prints the form it got
// The real compile server builds the sketch with the brain's Arduino library, which can't be had
// here, so the "firmware" is the sketch's own bytes as Intel HEX: a valid image the board stand-in
// takes, not a program it could run.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

static class Servers
{
	static void Main(string[] args)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
		listener.Start();
		Console.WriteLine("Servers listening on http://127.0.0.1:" + args[0]);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			string path = context.Request.Url.AbsolutePath;
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			NameValueCollection form = HttpUtility.ParseQueryString(body);
			string reply = "";
			int status = 200;
			if (path == "/compile")
			{
				string sketch = form["sketch"];
				reply = string.IsNullOrEmpty(sketch)
					? "{\"error\":\"no sketch was sent\"}"
					: "{\"error\":\"null\",\"firmware\":\"" + IntelHex(Encoding.UTF8.GetBytes(sketch)).Replace("\n", "\\n") + "\"}";
				Console.WriteLine("compile: " + (sketch == null ? 0 : sketch.Length) + " characters");
			}
			else if (path == "/session" || path == "/log")
			{
				foreach (string key in form)
					Console.WriteLine(path.Substring(1) + ": " + key + "=" + form[key]);
			}
			else if (path != "/")
			{
				status = 404;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.StatusCode = status;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	// 16-byte data records from address 0, each :LLAAAA00<data>CC, then the end record.
	static string IntelHex(byte[] data)
	{
		StringBuilder hex = new StringBuilder();
		for (int at = 0; at < data.Length; at += 16)
		{
			int count = Math.Min(16, data.Length - at);
			int sum = count + (at >> 8) + (at & 0xFF);
			hex.Append(':').Append(count.ToString("X2")).Append(at.ToString("X4")).Append("00");
			for (int i = at; i < at + count; i++)
			{
				hex.Append(data[i].ToString("X2"));
				sum += data[i];
			}
			hex.Append(((-sum) & 0xFF).ToString("X2")).Append('\n');
		}
		return hex.Append(":00000001FF\n").ToString();
	}
}
