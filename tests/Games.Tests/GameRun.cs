// Starts the game in the engine and server stand-ins on a fresh device folder, as the example does.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
	public static class GameRun
	{
		/// <summary>
		/// Tests run in a locale outside the EU (no consent popup at boot) whatever the machine's,
		/// unless a test sets LANG itself.
		/// </summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void FixLocale()
		{
			Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		}

		/// <summary>
		/// A new device folder, the stand-ins reset, and nothing started yet.
		/// </summary>
		public static string NewDevice()
		{
			string folder = Path.Combine(Path.GetTempPath(), "games-tests", Guid.NewGuid().ToString("N"));
			Restart(folder);
			return folder;
		}

		/// <summary>
		/// The stand-ins reset on that device folder (a second run finds its player), nothing started
		/// yet. The last run's objects go first with their OnDestroy (Engine.Reset sends none), so
		/// their handlers leave the game's static events.
		/// </summary>
		public static void Restart(string folder)
		{
			for (Transform root; (root = UnityEngine.Object.FindObjectOfType<Transform>()) != null; )
			{
				root.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(root.gameObject);
			}
			Engine.Frame();
			Engine.Reset(folder);
			Kanga.StandIn.Backend.Reset();
		}

		/// <summary>
		/// Caches the postcard bundle of that server path as a download would.
		/// </summary>
		public static string CachePostcard(string bundlePath)
		{
			string cached = Path.Combine(Application.persistentDataPath, "AssetBundles", Core.Utils.StringExtensions.CalculateMD5Hash("https://s3-eu-west-1.amazonaws.com/ellavio-dev/" + bundlePath));
			Directory.CreateDirectory(Path.GetDirectoryName(cached));
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Kanga/Media/ellavio-dev/postcards/welcome"), cached, true);
			return cached;
		}

		/// <summary>
		/// Puts the Bootstrap prefab in the scene on the current device and runs the given time.
		/// </summary>
		public static void Boot(float seconds = 1f)
		{
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Bootstrap"), null);
			Engine.Run(seconds);
		}
	}
}
