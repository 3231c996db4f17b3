// The start (not part of the app): `Player [--intent <json>] [--sample]` builds the scene (with
// --sample the PayPal sample's scene instead), then reads one command a line from standard input
// until `quit` or the end of input. The app's log goes to standard error.
using System;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string intent = null;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--intent") intent = args[i + 1];
			PlayerApp app = Array.IndexOf(args, "--sample") >= 0 ? PlayerApp.StartSample() : PlayerApp.Start(intent);
			string line;
			while (!app.Ended && (line = Console.ReadLine()) != null)
			{
				try
				{
					string output = app.Execute(line);
					if (output.Length > 0) Console.WriteLine(output.TrimEnd('\n'));
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			app.Quit();
			return 0;
		}
	}
}
