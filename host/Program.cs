// dotnet run --project host [COMMAND-FILE]: starts the game-server stand-in and the game, then runs commands.
namespace Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using var host = new GameHost(Console.Out);
			host.Start();
			host.Wait(1f);
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				if (!host.Run(line)) break;
			}
		}
	}
}
