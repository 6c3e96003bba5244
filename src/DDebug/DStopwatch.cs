/*
 * Shared lap timer for debug logging: Start creates or resets one static stopwatch, and Trace or
 * GetTime log the milliseconds since the last call, then restart the count.
 */
using System.Diagnostics;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace OBTANEX.DDebug
{
	public class DStopwatch
	{
		static Stopwatch _Stopwatch;
		public DStopwatch() { }
		
		public static void Start()
		{
			if(_Stopwatch == null)
			{
				_Stopwatch = new Stopwatch();
			}
			else
			{
				_Stopwatch.Reset();
			}
			
			_Stopwatch.Start();
		}
		
		/// <summary>
		/// Start must run first, because _Stopwatch stays null until then.
		/// </summary>
		public static void Trace(string msg="")
		{
			UnityEngine.Debug.Log(msg + "\t" + _Stopwatch.ElapsedMilliseconds);
			_Stopwatch.Reset();
			_Stopwatch.Start();
		}
		
		public static string GetTime(string msg="")
		{
			string str = msg + "\t" + _Stopwatch.ElapsedMilliseconds;
			_Stopwatch.Reset();
			_Stopwatch.Start();
			UnityEngine.Debug.Log(str);
			return str;
		}
	}
}
