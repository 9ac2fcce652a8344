using System;
using ElbeZa.Security.Cryptography;

namespace ElbeZa.Example
{
	/// <summary>
	/// Does the sending component's part in one DIGEST-MD5 login: answers the server's base64
	/// challenge from the first input line and checks its proof from the next.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- USER PASSWORD [SERVICE]");
				return 2;
			}
			try
			{
				CryptMD5Digest digest = new CryptMD5Digest(Console.ReadLine(), args.Length > 2 ? args[2] : "smtp");
				Console.WriteLine(digest.DigestMD5(args[0], args[1]));
				bool matched = digest.CompareResponse(Console.ReadLine());
				Console.WriteLine(matched ? "server proof matched" : "server proof did not match");
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
