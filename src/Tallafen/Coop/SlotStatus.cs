using Tallafen.Common;

namespace Tallafen.Coop
{
	/// <summary>
	/// The slot status a player sends with a room update; the values are those of
	/// RoomModel.SlotInfo.Status.
	/// </summary>
	public enum SlotStatus
	{
		Stay = (int)RoomModel.SlotInfo.Status.WAITING, // ただいるだけ
	}
}
