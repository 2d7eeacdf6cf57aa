namespace SNS
{
	/// <summary>
	/// What an SNS post invites to: the game itself, or a PVP room.
	/// </summary>
	public enum INVITATION_MODE
	{
		NORMAL,
		PVP,
	}
}
