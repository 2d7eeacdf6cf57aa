namespace Tallafen.Common
{
    /// <summary>
    /// Base of the request and reply shapes that JSONSerializer reads and writes (room, stage and
    /// battle models of co-op and PvP).
    /// </summary>
    public class BaseModel
    {
    }
}
