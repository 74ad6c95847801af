// Stand-in for Unity's Social API (the sign-in and achievements service): signs in locally and
// answers each achievement report with whether the player is signed in.
using System;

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
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(localUser.authenticated);
	}
}
