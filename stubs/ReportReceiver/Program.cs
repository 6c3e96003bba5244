// Stands in for the crash-report server that ErrorScreen posts to (it can't be had): listens on
// this machine, takes each form POST, prints its fields and answers 200.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public static class ReportReceiver
{
	/// <summary>Starts answering at the prefix (such as http://localhost:8765/); each report's fields go to the output.</summary>
	public static HttpListener Start(string prefix, TextWriter output)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		Task.Run(() => _Serve(listener, output));
		return listener;
	}

	static void _Serve(HttpListener listener, TextWriter output)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (HttpListenerException)
			{
				return;
			}
			string body = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding).ReadToEnd();
			NameValueCollection fields = HttpUtility.ParseQueryString(body);
			lock (output)
			{
				output.WriteLine("report " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
				foreach (string key in fields.AllKeys)
				{
					output.WriteLine("  " + key + ": " + fields[key]);
				}
				output.Flush();
			}
			context.Response.StatusCode = 200;
			byte[] reply = System.Text.Encoding.UTF8.GetBytes("OK");
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	static void Main(string[] args)
	{
		string prefix = args.Length > 0 ? args[0] : "http://localhost:8765/";
		Start(prefix, Console.Out);
		Console.WriteLine("listening on " + prefix);
		Thread.Sleep(Timeout.Infinite);
	}
}
