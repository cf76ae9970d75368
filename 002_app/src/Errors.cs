using System;

namespace app
{
	/// <summary>
	/// Tells the user of errors, on standard error
	/// </summary>
	public class Errors
	{
		public static void Error(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
