// Stand-in for UnityEngine.SystemInfo (engine stand-in): answers as the plain machine it runs on.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				ulong h = 14695981039346656037UL;
				foreach (char c in Environment.MachineName + "/" + Environment.UserName) { h ^= c; h *= 1099511628211UL; }
				return h.ToString("x16");
			}
		}

		public static string deviceModel => "PC";
		public static string deviceName => Environment.MachineName;
		public static string operatingSystem => RuntimeInformation.OSDescription;
	}
}
