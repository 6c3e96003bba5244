// Stands in for the phone platform that the game's CommonLib asks: the licence check always
// refuses; the store answers "not paid" unless a test itself sets it paid; bundle facts are
// constants; the language is the engine's system language.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Platform
{
	public static class Licence
	{
		/// <summary>No licence server is reached: the check always fails.</summary>
		public static bool Check()
		{
			return false;
		}
	}

	public static class Store
	{
		static bool _Paid;

		/// <summary>The store requests made, newest last.</summary>
		public static List<string> Requests = new List<string>();

		public static bool IsPaid { get { return _Paid; } }

		/// <summary>Only for a test's own use: what the store answers from now on.</summary>
		public static void SetPaidForTest(bool paid)
		{
			_Paid = paid;
		}

		/// <summary>Records and prints the request to open the store page of the bundle.</summary>
		public static void Open(string bundleIdentifier)
		{
			Requests.Add(bundleIdentifier);
			Console.Out.WriteLine("store: open " + bundleIdentifier);
		}
	}

	public static class Bundle
	{
		public const string Version = "1.0.0";
		public const string Identifier = "com.example.dungeon";

		public static SystemLanguage Language { get { return Application.systemLanguage; } }
	}
}
