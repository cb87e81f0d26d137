/*
 * Holds shared static state, a list of batch objects and a batch title, both starting empty.
 */
using System.Collections.Generic;

namespace Common
{
	public static class Dump
	{
		public static List<object> batchList;

		public static string batchTitle;

		// Common.Dump
		static Dump()
		{
			Dump.batchList = new List<object>();
			Dump.batchTitle = "";
		}
	}
}
