/*
 * Installs a plugin into FL Studio by copying its files into a folder named after the plugin under
 * each Fruity Generators directory it finds. Main gets the plugin name and file list either from
 * the only subfolder of the current directory, when there are no arguments, or from the arguments.
 * It then reads install locations from the machine-wide Image-Line registry key and empties and
 * refills each target folder. Fail reports errors on the console when silent and in a message box
 * otherwise, and returns -1, which Main passes back as the exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace FLPluginInstaller
{
    class Program
    {
		private static string[] _flPaths = {
			"FL Studio 12\\Plugins\\Fruity\\Generators",
			"FL Studio 20\\Plugins\\Fruity\\Generators",
		};

		
		/// <summary>
		/// Set by any "-s" argument; it switches reporting from message boxes to the console.
		/// </summary>
		private static bool silent = false;

		private static int Fail(String message)
		{
			if (silent)
				Console.WriteLine("Failure: " + message);
			else
				MessageBox.Show(message, "Failed!", MessageBoxButtons.OK);
			return -1;
		}

		static int Main(string[] args)
        {
			try
			{
				List<String> filesToCopy = new List<string>();
				string pluginName = null;

			    string[] subdirs = Directory.GetDirectories(Directory.GetCurrentDirectory());
				// Automatic mode applies only with exactly one subfolder and no arguments; the
				// folder name becomes the plugin name and only its top-level files are collected.
				if (subdirs.Length == 1 && args.Length == 0)
				{
					pluginName = Path.GetFileName(subdirs[0]);
					string[] allfiles = Directory.GetFiles(subdirs[0]);
					foreach (string f in allfiles)
						filesToCopy.Add(f);
				}

				if (pluginName == null)
				{
					// Needs at least a name and one source, e.g. "MyPlugin a.dll"; a "-s" argument
					// counts toward the two.
					if (args.Count() < 2)
					{
						return Fail("Command line arguments incorrect! First argument must be the name of the plugin, followed by a list of files/folders to copy.");
					}

					// The flag is read before sources are checked, so failures while reading them
					// already go to the console.
					foreach(var arg in args) if (arg == "-s") silent = true;

					foreach (var arg in args)
					{
						// The first argument that is not "-s" becomes the plugin name, and every
						// later one is a source.
						if (pluginName == null && arg != "-s")
							pluginName = arg;
						else if (arg == "-s")
							continue;
						else
						{
							FileAttributes attr = 0;
							try
							{
								attr = File.GetAttributes(arg);
							}
							catch (Exception e)
							{
								return Fail("error opening source file (" + arg + "):\n" + e.ToString());
							}

							// A directory contributes only its top-level files, not its
							// subfolders.
							if ((attr & FileAttributes.Directory) > 0)
							{
								string[] allfiles = Directory.GetFiles(arg);
								foreach (string f in allfiles)
									filesToCopy.Add(f);
							}
							else
							{
								filesToCopy.Add(arg);
							}
						}
					}
				}
				
				// The key is opened with write access, so a failure to open it throws and lands in
				// the outer catch.
				var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Image-Line\\Shared\\Paths", true);
				if (key == null)
				{
					return Fail("Failed to find FL install location, is FL Studio installed?");
				}

				List<string> installedPaths = new List<string>();

				Console.WriteLine("Preparing to copy plugin (" + pluginName + ")...");
				Console.WriteLine("FL Paths element found...");

				var flLoc = (string)key.GetValue("Image-Line");

				List<string> pathsToCopy = new List<string>();
				var flStudioLink = (string)key.GetValue("FL Studio");

				if (flStudioLink != null)
				{
					// The install root is taken as the parent directory of the "FL Studio"
					// registry value.
					pathsToCopy.Add(Path.GetFullPath(Path.GetDirectoryName(flStudioLink) + "\\Plugins\\Fruity\\Generators\\" + pluginName + "\\"));
				}

				if (flLoc != null)
				{
					Console.WriteLine("FL root path found at (" + flLoc + ")!");
					if (!flLoc.EndsWith("\\"))
						flLoc += "\\";
					var flPathTemplate = flLoc + "FL Studio @NUM@\\Plugins\\Fruity\\Generators";
					// Probes "FL Studio 10" through "FL Studio 29"; GetFullPath normalises each
					// path so the Contains check skips one already added from the "FL Studio"
					// value.
					for (int i = 10; i < 30; ++i)
					{
						var flPath = flPathTemplate.Replace("@NUM@", i.ToString());
						if (Directory.Exists(flPath))
						{
							Console.WriteLine("FL install found at (" + flPath + ")! Installing plugin...");
							var pathToCopy = Path.GetFullPath(flPath + "\\" + pluginName + "\\");

							if (!pathsToCopy.Contains(pathToCopy))
								pathsToCopy.Add(pathToCopy);
						}
					}
				}

				// Every collected path gets the same treatment: it is created if absent,
				// emptied of its top-level files, then filled.
				foreach (var path in pathsToCopy)
				{
					if (!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}

					// Only files are deleted; subfolders stay.
					foreach (var file in Directory.GetFiles(path))
					{
						Console.WriteLine("Cleaning up existing file (" + file + ")");
						File.Delete(file);
					}

					installedPaths.Add(path);
					
					foreach (var file in filesToCopy)
					{
						var copiedFilename = Path.GetFileName(file);
						// The path already ends with a backslash, so plain concatenation yields
						// the target file path.
						var copiedFile = path + copiedFilename;

						Console.WriteLine("Copying new file (" + copiedFile + ")");
						File.Copy(file, copiedFile);
					}
				}

				// With no targets the copy loop did nothing, so the error is raised after it.
				if (pathsToCopy.Count == 0)
				{
					return Fail("Plugin was not installed (didn't find any FL Studio versions to install to)");
				}

				string installLocations = "Plugin (" + pluginName + ") installed to: \n";
				foreach (var path in installedPaths)
				{
					installLocations += path + "\n";
				}

				if (!silent)
					MessageBox.Show(installLocations, "Success!", MessageBoxButtons.OK);			
			}
			catch (Exception e)
			{
				// Any other error ends here, for example a plugin file locked by a running FL
				// Studio.
				return Fail("Exception occurred. Make sure you close FL Studio before running this installer! Error:\n" + e.ToString());
			}

			return 0; // success
        }




    }




}
