using System;

namespace app
{
	public class Global
	{
		/// <summary>
		/// Full path of the running program's own file
		/// </summary>
		public static string ModuleFileName = Environment.ProcessPath;
	}
}
