// Stand-in for the game's server: the endpoints of the unit screens (decks, box, growth), each
// answering in the shape the client's parsing code reads, from the Player record.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		partial void RegisterUnit()
		{
		}
	}
}
