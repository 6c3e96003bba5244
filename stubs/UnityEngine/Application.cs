// Stands in for the engine: the application, logging, system facts and the WWW form post (a real HTTP
// POST through HttpClient; nothing fakes a reply).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, LinuxPlayer = 13 }

	/// <summary>The values are the engine's, since the game saves (int)SystemLanguage.</summary>
	public enum SystemLanguage { English = 10, Japanese = 22, Unknown = 42 }

	public static class Application
	{
		/// <summary>The folder named by PERSISTENT_DATA_PATH, else ./persistent.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string unityVersion { get { return "3.5.7f6"; } }
		public static void Quit() { Host.QuitRequested = true; }

		/// <summary>Japanese when the environment's LANG starts with "ja", else English.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LANG") ?? string.Empty;
				return lang.StartsWith("ja") ? SystemLanguage.Japanese : SystemLanguage.English;
			}
		}
	}

	public static class Debug
	{
		/// <summary>A released player.</summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(string message) { Console.Out.WriteLine(message); }
		public static void LogWarning(string message) { Console.Error.WriteLine("warning: " + message); }
		public static void LogError(string message) { Console.Error.WriteLine("error: " + message); }
	}

	public static class SystemInfo
	{
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
	}

	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)GC.GetTotalMemory(false); } }
	}

	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

	public sealed class WWWForm
	{
		internal List<KeyValuePair<string, string>> _Fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { _Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
	}

	/// <summary>Posts the form at once; isDone turns true when the reply or the failure has come.</summary>
	public class WWW
	{
		static readonly HttpClient _Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<byte[]> _Task;
		string _Error;

		public WWW(string url, WWWForm form)
		{
			_Task = _Post(url, form);
		}

		async Task<byte[]> _Post(string url, WWWForm form)
		{
			try
			{
				HttpResponseMessage res = await _Client.PostAsync(url, new FormUrlEncodedContent(form._Fields));
				byte[] body = await res.Content.ReadAsByteArrayAsync();
				if (!res.IsSuccessStatusCode) _Error = (int)res.StatusCode + " " + res.ReasonPhrase;
				return body;
			}
			catch (Exception e)
			{
				_Error = e.Message;
				return new byte[0];
			}
		}

		public bool isDone { get { return _Task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? _Error : null; } }
		public byte[] bytes { get { return isDone ? _Task.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}
}
