using System;

namespace Common
{
	public static class NewC
	{
		// Common.NewC
		public static void SetLog(int _av, double _p, int _type, string Msg)
		{
			// One console line per step, tagged with the task's av, p and type.
			Console.WriteLine(string.Format("[{0}_{1}_{2}] {3}", _av, _p, _type, Msg));
		}
	}
}
