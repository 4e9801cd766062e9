/// <summary>
/// Receives the events GameEvent.FireEvent raises.
/// </summary>
public delegate void GameEventHandler(GameEvent e);
