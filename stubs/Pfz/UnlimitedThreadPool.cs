// Stand-in for the Pfz library's UnlimitedThreadPool: every action runs on a new background
// thread, so that it does not keep the process alive.
using System;
using System.Threading;

namespace Pfz.Threading
{
	public static class UnlimitedThreadPool
	{
		public static void Run(Action action)
		{
			new Thread(action.Invoke) { IsBackground = true }.Start();
		}
	}
}
