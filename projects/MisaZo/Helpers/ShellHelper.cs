/*
 * Starts an external program, waits for it to end and returns its exit code with all text it wrote
 * to standard output and standard error, merged in arrival order. When output is redirected, both
 * streams are read asynchronously into one shared builder, and the Exited event signals
 * completion. Two helpers separately quote a single argument that contains a space.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Text;

namespace MisaZo.Helpers
{
	public static class ShellHelper
	{
		public static Tuple<int, string> Run(string fileName, params string[] arguments)
		{
			return Run(fileName, null, arguments);
		}

		public static Tuple<int, string> Run(string fileName, ProcessStartInfo procStartInfoOptions, params string[] arguments)
		{
			try
			{
				// Arguments with a space or newline are wrapped in double quotes unless they
				// already start or end with one, so a b becomes "a b" while "a b stays as given.
				var procStartInfo = new ProcessStartInfo(fileName, arguments
						.Select(s => !(s.Contains(" ") || s.Contains("\n")) || s.StartsWith("\"") || s.EndsWith("\"")
							? s
							: "\"" + s + "\"")
						.ToDelimitedString(" "));

				// Without options, all three streams are redirected with no shell and no window;
				// only the five flags below are taken from caller-supplied options.
				if (procStartInfoOptions == null)
				{
					procStartInfoOptions = new ProcessStartInfo
					{
						RedirectStandardInput = true,
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						UseShellExecute = false,
						CreateNoWindow = true,
					};
				}

				procStartInfo.RedirectStandardInput = procStartInfoOptions.RedirectStandardInput;
				procStartInfo.RedirectStandardOutput = procStartInfoOptions.RedirectStandardOutput;
				procStartInfo.RedirectStandardError = procStartInfoOptions.RedirectStandardError;
				procStartInfo.UseShellExecute = procStartInfoOptions.UseShellExecute;
				procStartInfo.CreateNoWindow = procStartInfoOptions.CreateNoWindow;

				var proc = new Process
				{
					StartInfo = procStartInfo,
					EnableRaisingEvents = true,
				};

				var sbOutput = new StringBuilder();
				var locker = new object();
				// Both handlers append to the same builder, so the lock stops concurrent stdout
				// and stderr lines from interleaving mid-write.
				proc.OutputDataReceived += (s, e) =>
				{
					lock (locker)
						sbOutput.AppendLine(e.Data);
				};
				proc.ErrorDataReceived += (s, e) =>
				{
					lock (locker)
						sbOutput.AppendLine(e.Data);
				};

				AutoResetEvent aevExited = null;
				if (procStartInfoOptions.RedirectStandardOutput || procStartInfoOptions.RedirectStandardError)
				{
					aevExited = new AutoResetEvent(false);
					proc.Exited += (s, e) =>
					{
						aevExited.Set();
					};
				}

				proc.Start();
				if (procStartInfo.RedirectStandardOutput)
					proc.BeginOutputReadLine();
				if (procStartInfo.RedirectStandardError)
					proc.BeginErrorReadLine();

				if (procStartInfoOptions.RedirectStandardOutput || procStartInfoOptions.RedirectStandardError)
				{
					while (!aevExited.WaitOne(1));
					aevExited.Dispose();
					proc.WaitForExit(); // lets the asynchronous readers deliver the last of the output
				}
				else
					proc.WaitForExit();

				// Taking the lock again keeps a late handler from appending while the text is
				// copied out.
				lock (locker)
					return Tuple.Create(proc.ExitCode, sbOutput.ToString(0, sbOutput.Length));
			}
			catch
			{
				throw;
			}
		}

		public static string QuoteIfHasSpaces(string argument)
		{
			var sb = new StringBuilder();
			AppendQuotedIfHasSpaces(sb, argument);
			return sb.ToString();
		}

		/// <summary>
		/// Unlike Run, only a space triggers quoting and existing quotes are not checked, so a"b c
		/// becomes "a"b c".
		/// </summary>
		public static void AppendQuotedIfHasSpaces(StringBuilder sb, string argument)
		{
			if (argument.Contains(" "))
			{
				sb.Append("\"");
				sb.Append(argument);
				sb.Append("\"");
			}
			else
			{
				sb.Append(argument);
			}
		}
	}
}
