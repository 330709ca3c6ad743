using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the program as host/ does, from EntryPoint, and returns what it printed.</summary>
public static class Game
{
	public static string NewDataFolder()
	{
		string data = Path.Combine(Path.GetTempPath(), "beeleader-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		return data;
	}

	/// <summary>Host options as on the command line; input lines as in an --input script.</summary>
	public static string Run(string data, int frames, params string[] input)
	{
		EngineHost.Reset();
		string script = Path.Combine(data, "input.txt");
		File.WriteAllLines(script, input);
		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(log);
		int code;
		try {
			code = Program.Main(new string[] { "--data", data, "--frames", frames.ToString(), "--input", script });
		} finally {
			Console.SetOut(stdout);
		}
		Assert.True(code == 0, log.ToString());
		return log.ToString();
	}
}
