// The start: plays Unity's part for the game's scripts. Starts the server stand-in unless
// POPS_SERVER is set, builds the scene, runs frames and shows the screen after each input line.
using System;
using UnityEngine;

public static class Program
{
	const float SecondsPerInput = 2f;

	public static int Main()
	{
		PopsServer.Server server = null;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("POPS_SERVER")))
		{
			server = PopsServer.Server.Start(Environment.GetEnvironmentVariable("POPS_SERVER_FILES"));
			Environment.SetEnvironmentVariable("POPS_SERVER", server.BaseUrl);
		}

		GameScene.Build().SetActive(true);
		StandIn.SendFocus(true);
		Show();

		string line;
		while (!StandIn.QuitCalled && (line = Console.ReadLine()) != null)
		{
			HostScreen.Apply(line);
			Show();
		}

		StandIn.SendFocus(false);
		StandIn.RunFrame();
		if (server != null)
			server.Dispose();
		return 0;
	}

	static void Show()
	{
		StandIn.RunSeconds(SecondsPerInput);
		Console.WriteLine("----");
		Console.Write(HostScreen.Render());
	}
}
