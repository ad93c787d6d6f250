// Stand-in for Microsoft.Xna.Framework.GamerServices, the console's sign-in, guide and
// marketplace, which MonoGame does not have. Only the members the game calls. Nobody is signed in
// to LIVE, and the game counts as a trial (unpaid) unless a test sets IsTrialMode itself.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		public static bool IsVisible { get { return false; } }

		public static bool IsTrialMode { get; set; } = true;

		/// <summary>
		/// The marketplace cannot be reached here; nothing is bought.
		/// </summary>
		public static void ShowMarketplace(PlayerIndex player)
		{
		}

		/// <summary>
		/// The selector picks the one storage device this machine has, at once.
		/// </summary>
		public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
		{
			IAsyncResult result = new SelectorResult(state);
			if (callback != null)
				callback(result);
			return result;
		}

		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			return new StorageDevice();
		}

		class SelectorResult : IAsyncResult
		{
			public SelectorResult(object state) { AsyncState = state; }
			public object AsyncState { get; private set; }
			public System.Threading.WaitHandle AsyncWaitHandle { get { return new System.Threading.ManualResetEvent(true); } }
			public bool CompletedSynchronously { get { return true; } }
			public bool IsCompleted { get { return true; } }
		}
	}

	public class GamerPrivileges
	{
		public bool AllowPurchaseContent { get { return false; } }
	}

	public class SignedInGamer
	{
		public PlayerIndex PlayerIndex { get; set; }
		public bool IsSignedInToLive { get { return false; } }
		public GamerPrivileges Privileges { get; } = new GamerPrivileges();
	}

	public class Gamer
	{
		public static List<SignedInGamer> SignedInGamers { get; } = new List<SignedInGamer>();
	}
}
