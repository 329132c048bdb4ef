// The engine's part of a run: puts the Bootstrap prefab in the scene, runs frames and reads commands.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

public static class Program
{
	private const string USAGE = "commands: run SECONDS | click PATH | load PATH | back | pause | resume | show | quit";

	/// <summary>
	/// Options: --data FOLDER (the device folder), --platform NAME (a RuntimePlatform),
	/// --offline (no internet).
	/// </summary>
	public static int Main(string[] args)
	{
		// The device folder defaults to games-device under the system temp folder; --data replaces
		// it.
		string dataFolder = Path.Combine(Path.GetTempPath(), "games-device");
		string platform = null;
		bool offline = false;
		for (int i = 0; i < args.Length; i++)
		{
			// An option that needs a value is ignored when it is the last argument, and unknown
			// arguments are skipped.
			if (args[i] == "--data" && i + 1 < args.Length)
			{
				dataFolder = args[++i];
			}
			else if (args[i] == "--platform" && i + 1 < args.Length)
			{
				platform = args[++i];
			}
			else if (args[i] == "--offline")
			{
				offline = true;
			}
		}
		Engine.Reset(dataFolder);
		if (platform != null)
		{
			// Case is ignored; a name outside RuntimePlatform throws and ends the run.
			Engine.Platform = Enum.Parse<RuntimePlatform>(platform, true);
		}
		if (offline)
		{
			Engine.InternetReachability = NetworkReachability.NotReachable;
		}
		Kanga.StandIn.Backend.Reset();

		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Bootstrap"), null);
		Engine.Frame();

		Console.WriteLine(USAGE);
		string line;
		// End of input ends the loop with exit code 0, the same as quit.
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0)
			{
				continue;
			}
			// The command is the text before the first space and the argument is the trimmed rest,
			// so "click  Menu/Play" gives click and Menu/Play.
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
			Console.WriteLine("> " + line);
			switch (command)
			{
				case "run":
					// The invariant culture makes "0.5" parse the same under every system locale;
					// an empty or non-numeric argument throws.
					Engine.Run(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "click":
					if (!Engine.Click(argument))
					{
						Console.WriteLine("no button at " + argument);
					}
					Engine.Frame();
					break;
				case "load":
					// The cast gives null both for a missing path and for an asset that is not a
					// GameObject.
					GameObject prefab = Resources.Load(argument) as GameObject;
					if (prefab == null)
					{
						Console.WriteLine("no prefab at " + argument);
						break;
					}
					UnityEngine.Object.Instantiate(prefab, UI.ScreenManager.Instance.GetCanvas().transform);
					Engine.Frame();
					break;
				case "back":
					Engine.Back();
					Engine.Frame();
					break;
				case "pause":
					// Pausing runs no frame, while resume runs one at once.
					Engine.Pause(true);
					break;
				case "resume":
					Engine.Pause(false);
					Engine.Frame();
					break;
				case "show":
					Console.Write(Engine.Show());
					break;
				case "quit":
					return 0;
				default:
					Console.WriteLine(USAGE);
					break;
			}
		}
		return 0;
	}
}
