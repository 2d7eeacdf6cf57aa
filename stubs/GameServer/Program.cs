// Runs the game-server stand-in alone: dotnet run --project stubs/GameServer -- PORT
namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using var server = new Server();
			server.Log = Console.WriteLine;
			server.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
			Console.WriteLine("game server stand-in on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
