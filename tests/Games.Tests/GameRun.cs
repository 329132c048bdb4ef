// Starts the game in the engine and server stand-ins on a fresh device folder, as the example does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
	public static class GameRun
	{
		// A locale outside the EU (no consent popup at boot) whatever the machine's, unless a test sets LANG.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void FixLocale()
		{
			Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		}

		private static bool s_bootInterstitialTried;

		// A new device folder, the stand-ins reset, nothing started. The game tries its boot interstitial
		// once a process: the first call spends that try through the game's own call on a device with no
		// ad locations, so no test's boot shows it (each run of the example is a process and shows it).
		public static string NewDevice()
		{
			if (!s_bootInterstitialTried)
			{
				s_bootInterstitialTried = true;
				Restart(Path.Combine(Path.GetTempPath(), "games-tests", Guid.NewGuid().ToString("N")));
				CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();
			}
			string folder = Path.Combine(Path.GetTempPath(), "games-tests", Guid.NewGuid().ToString("N"));
			Restart(folder);
			return folder;
		}

		// The stand-ins reset on that folder; the last run's objects go first with their OnDestroy, which
		// Engine.Reset does not send, so their handlers leave the game's static events.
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

		// Caches the postcard bundle of that server path as a download would.
		public static string CachePostcard(string bundlePath)
		{
			string cached = Path.Combine(Application.persistentDataPath, "AssetBundles", Core.Utils.StringExtensions.CalculateMD5Hash("https://s3-eu-west-1.amazonaws.com/ellavio-dev/" + bundlePath));
			Directory.CreateDirectory(Path.GetDirectoryName(cached));
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Kanga/Media/ellavio-dev/postcards/welcome"), cached, true);
			return cached;
		}

		// The server stand-in's documents of that type, read with the game's own JSON.
		public static List<Hashtable> Documents(string typeName)
		{
			return Kanga.StandIn.Backend.Documents(typeName).ConvertAll(json => (Hashtable)Core.Utils.JSON.JsonDecode(json));
		}

		// A run of the example, a process of its own, on that device folder: what it prints for the commands.
		public static string Example(string folder, string commands)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "Example.dll --data " + folder) { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
			using (Process example = Process.Start(start))
			{
				example.StandardInput.Write(commands + "\nquit\n");
				example.StandardInput.Close();
				string output = example.StandardOutput.ReadToEnd();
				example.WaitForExit();
				return output;
			}
		}

		// The Bootstrap prefab put in the scene, then the given time run.
		public static void Boot(float seconds = 1f)
		{
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Bootstrap"), null);
			Engine.Run(seconds);
		}

		// A prefab put on the screen canvas, as the example's `load` does, then one frame run.
		public static GameObject Load(string path)
		{
			GameObject loaded = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path), UI.ScreenManager.Instance.GetCanvas().transform);
			Engine.Frame();
			return loaded;
		}
	}
}
