using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the program from its start, host/ and EntryPoint, as a process of its own so that no
/// state is left over between tests, and returns what it printed.</summary>
public static class Game
{
	public static string NewDataFolder()
	{
		string data = Path.Combine(Path.GetTempPath(), "beeleader-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		return data;
	}

	/// <summary>Runs the given frames with the input lines of an --input script; the run must end well.</summary>
	public static string Run(string data, int frames, params string[] input)
	{
		return Run(data, new string[] { "--frames", frames.ToString() }, input);
	}

	public static string Run(string data, string[] options, params string[] input)
	{
		string script = Path.Combine(data, "input.txt");
		File.WriteAllLines(script, input);
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		// The game finds Assets/Resources above its folder or the working one, wherever the tests were built.
		start.WorkingDirectory = Path.GetFullPath(Path.Combine(CallerFolder(), "..", ".."));
		start.ArgumentList.Add(typeof(Program).Assembly.Location);
		foreach (string option in new string[] { "--data", data, "--input", script })
			start.ArgumentList.Add(option);
		foreach (string option in options)
			start.ArgumentList.Add(option);
		using (Process host = Process.Start(start)) {
			System.Threading.Tasks.Task<string> errors = host.StandardError.ReadToEndAsync();
			string log = host.StandardOutput.ReadToEnd() + errors.Result;
			host.WaitForExit();
			Assert.True(host.ExitCode == 0, log);
			return log;
		}
	}

	static string CallerFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "")
	{
		return Path.GetDirectoryName(path);
	}

	/// <summary>The last dump of a log.</summary>
	public static string LastDump(string log)
	{
		int at = log.LastIndexOf("== dump");
		Assert.True(at >= 0, log);
		return log.Substring(at);
	}
}
