/*
 * Produces random bytes by mixing cryptographic random output with a spin count and the clock.
 * MeasureSpin runs ReleaseAfterDelay on a new probe in a helper thread and counts yield-and-check
 * rounds until that thread sets the probe's released flag under syncRoot. FillRandom XORs that
 * count and the milliseconds since 1970 into each byte.
 */
namespace Core
{
	using System;
	using System.Security.Cryptography;
	using System.Threading;

	public class TimingProbe
	{
		private int delayMs;
		private bool released;
		private object syncRoot;
		static readonly DateTime epoch = new DateTime(1970, 1, 1);

		private TimingProbe(int A_1)
		{
			this.delayMs = A_1;
			this.released = false;
			this.syncRoot = new object();
		}
		public static long NowMilliseconds()
		{
			TimeSpan timeSpan = (DateTime.UtcNow - TimingProbe.epoch);
			return (long)timeSpan.TotalMilliseconds;
		}
		public static void FillRandom(byte[] A_0, int A_1, int A_2)
		{
			var random = RandomNumberGenerator.Create();
			byte[] buffer = new byte[8];
			int first = A_1;
			// The last index is inclusive: A_1 = 4 and A_2 = 3 write indices 4 to 6, and A_2 = 0
			// writes nothing.
			int num = A_1 + A_2 - 1;
			for (int i = first; i <= num; i++)
			{
				random.GetBytes(buffer);
				long num2 = BitConverter.ToInt64(buffer, 0);
				num2 ^= TimingProbe.MeasureSpin(10);
				num2 ^= TimingProbe.NowMilliseconds();
				A_0[i] = (byte)num2;
			}
		}
		public static int MeasureSpin(int A_0)
		{
			int num = 0;
			bool flag = false;
			var probe = new TimingProbe(A_0);
			var thread = new Thread(new ThreadStart(probe.ReleaseAfterDelay));
			thread.Priority++;
			thread.Start();
			while (!flag)
			{
				num++;
				Thread.Sleep(0);
				lock (probe.syncRoot)
				{
					flag = probe.released;
				}
			}
			return num;
		}
		public void ReleaseAfterDelay()
		{
			Thread.Sleep(this.delayMs);
			lock (this.syncRoot)
			{
				this.released = true;
			}
		}
	}
}
