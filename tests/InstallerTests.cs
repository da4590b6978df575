/*
 * Runs end-to-end tests of the installer through Mono. Each test first builds its own temp tree
 * with a work/src source folder. It then calls fl-studio.sh to lay out FL Studio version folders
 * there and runs the installer with a chosen working directory and arguments. Finally it checks
 * the exit code, the console text and the files in each version's Generators folder. Message boxes
 * are closed by sending Return with xdotool, and Dispose deletes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace FLPluginInstaller.Tests
{
	// Each test runs the built FLPluginInstaller.exe under Mono, as a user would, in its own folder
	// with its own registry, against the stand-in install made by stubs/fl-studio.sh.
	public class InstallerTests : IDisposable
	{
		/// <summary>
		/// A random temp folder per instance, and xUnit makes one instance per test, so tests share
		/// no files or registry.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public InstallerTests()
		{
			// src ends up with a.dll and exactly one subfolder, dir, which holds b.txt and c.txt.
			Directory.CreateDirectory(Path.Combine(_dir, "work", "src", "dir"));
			File.WriteAllText(Path.Combine(_dir, "work", "src", "a.dll"), "a");
			File.WriteAllText(Path.Combine(_dir, "work", "src", "dir", "b.txt"), "b");
			File.WriteAllText(Path.Combine(_dir, "work", "src", "dir", "c.txt"), "c");
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private Process Start(string cwd, params string[] command)
		{
			// Each argument after the first is wrapped in double quotes, so "My Synth" stays one
			// argument; embedded quotes are not escaped.
			var info = new ProcessStartInfo(command[0], string.Join(" ", command.Skip(1).Select(a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = Path.Combine(_dir, cwd),
			};
			// Every process started here, script and installer alike, uses one Mono registry
			// folder under _dir.
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "reg");
			// Lets Mono match paths case-insensitively and accept backslash separators.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
		}

		private void FlStudio(params string[] args)
		{
			// Waiting for the script means the folders exist before the installer starts.
			Start("", new[] { "sh", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/fl-studio.sh") }.Concat(args).ToArray()).WaitForExit();
		}

		// Runs the installer in cwd, presses OK on the box titled box (each second until it closes)
		// unless box is null, and gives back the exit code and the console output.
		private (int, string) Install(string box, string cwd, params string[] args)
		{
			var installer = Start(cwd, new[] { "mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FLPluginInstaller.exe") }.Concat(args).ToArray());
			// Up to 60 one-second waits; after each timeout, Return goes to a visible window
			// titled exactly box, e.g. ^Success!$.
			for (int i = 0; box != null && i < 60 && !installer.WaitForExit(1000); i++)
				Start("", "xdotool", "search", "--onlyvisible", "--name", "^" + box + "$", "windowfocus", "key", "Return").WaitForExit();
			// A hung installer fails the test instead of blocking it.
			Assert.True(installer.WaitForExit(60000));
			return (installer.ExitCode, installer.StandardOutput.ReadToEnd());
		}

		private string[] Installed(int version, string name)
		{
			var target = Path.Combine(_dir, "fl", "FL Studio " + version, "Plugins", "Fruity", "Generators", name);
			// Only top-level files, sorted, so the expected arrays show src/dir's files placed
			// flat in the plugin folder.
			return Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(f => f).ToArray();
		}

		[Fact]
		public void InstallsFilesAndFoldersIntoEveryVersion()
		{
			FlStudio("fl", "20", "12");
			Directory.CreateDirectory(Path.Combine(_dir, "fl", "FL Studio 12", "Plugins", "Fruity", "Generators", "My Synth"));
			// old.dll is missing from the expected list below, so the existing plugin folder must
			// be cleared.
			File.WriteAllText(Path.Combine(_dir, "fl", "FL Studio 12", "Plugins", "Fruity", "Generators", "My Synth", "old.dll"), "old");
			Assert.Equal(0, Install("Success!", "work", "My Synth", "src/a.dll", "src/dir").Item1);
			Assert.Equal(new[] { "a.dll", "b.txt", "c.txt" }, Installed(12, "My Synth"));
			Assert.Equal(new[] { "a.dll", "b.txt", "c.txt" }, Installed(20, "My Synth"));
		}

		[Fact]
		public void FolderModeInstallsTheOnlySubfolder()
		{
			FlStudio("fl", "20");
			// With no arguments, run from work/src, the plugin gets its name from the only
			// subfolder, dir.
			Assert.Equal(0, Install("Success!", "work/src").Item1);
			Assert.Equal(new[] { "b.txt", "c.txt" }, Installed(20, "dir"));
		}

		[Fact]
		public void InstallsBesideTheExeWithoutTheImageLineValue()
		{
			FlStudio("-x", "fl", "20");
			// With no box to press, this run must finish within 60 s without showing one.
			Assert.Equal(0, Install(null, "work", "P", "src/a.dll", "-s").Item1);
			Assert.Equal(new[] { "a.dll" }, Installed(20, "P"));
		}

		[Theory]
		[InlineData("fl 20", "missing.dll", "Failure: error opening source file (missing.dll)")]
		[InlineData("", "src/a.dll", "Failure: Failed to find FL install location, is FL Studio installed?")]
		[InlineData("fl", "src/a.dll", "Failure: Plugin was not installed (didn't find any FL Studio versions")]
		[InlineData("fl 20", "src/a.dll src/a.dll", "Failure: Exception occurred. Make sure you close FL Studio")]
		public void SilentFailuresArePrinted(string install, string sources, string failure)
		{
			if (install != "")
				FlStudio(install.Split(' '));
			// Arguments are P, then the space-split sources, then -s.
			var result = Install(null, "work", new[] { "P" }.Concat(sources.Split(' ')).Concat(new[] { "-s" }).ToArray());
			Assert.Equal(255, result.Item1);
			Assert.Contains(failure, result.Item2);
		}

		[Fact]
		public void TooFewArgumentsShowTheFailedBox()
		{
			// Only a plugin name and no sources; the Failed! box is dismissed.
			Assert.Equal(255, Install("Failed!", "work", "P").Item1);
		}
	}
}
