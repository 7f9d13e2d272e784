/// <summary>
/// Codes of the race events raised to the whole room. They share the event channel with
/// PhotonController.EventCode, whose values start at 100, so the two never collide.
/// </summary>
public enum PhotonConstEvent : byte
{
    START_FINISH_TIMER = 1,
    PLAYER_FINISH_EVENT = 2
}
