/*
 * Checks that a second TrolleyPC started while one runs exits at once with code 0 and leaves the
 * first running; both run through a copy of mono-sgen named TrolleyPC.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace TrolleyPC.Tests
{
	public class StartTests
	{
		/* Spusti TrolleyPC.exe jako README: pres kopii runtime Mona jmenem TrolleyPC */
		private static Process Start(string dir)
		{
			return Process.Start(Path.Combine(dir, "TrolleyPC"), "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrolleyPC.exe") + "\"");
		}

		[Fact]
		public void SecondCopyExitsAtOnce()
		{
			string dir = Path.Combine(Path.GetTempPath(), "TrolleyPCStart");
			Directory.CreateDirectory(dir);
			File.Copy("/usr/bin/mono-sgen", Path.Combine(dir, "TrolleyPC"), true);
			Process first = Start(dir);
			try
			{
				// Gives the first copy 4 s to start; it must still be running before the second
				// starts.
				Thread.Sleep(4000);
				Assert.False(first.HasExited);
				Process second = Start(dir);
				Assert.True(second.WaitForExit(10000));
				Assert.Equal(0, second.ExitCode);
				Assert.False(first.HasExited);
			}
			finally
			{
				first.Kill();
			}
		}
	}
}
