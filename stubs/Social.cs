// Stand-in for Unity's Social API (the sign-in and achievements service): signs in locally and
// records the achievements reported while signed in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class LocalUser
	{
		public bool authenticated { get; private set; }
		public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
		public void SignOut() => authenticated = false;
	}

	public static class Social
	{
		public static readonly LocalUser localUser = new LocalUser();
		/// <summary>Achievement ids reported while signed in, oldest first.</summary>
		public static readonly List<string> reportedAchievements = new List<string>();
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (localUser.authenticated && progress >= 100.0) reportedAchievements.Add(achievementID);
			callback?.Invoke(localUser.authenticated);
		}
	}
}
