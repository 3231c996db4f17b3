/// <summary>
/// Callback types: one receives a CEvent, the other takes nothing.
/// </summary>
public delegate void DataEventHandlerFunction( CEvent e );

public delegate void EventHandlerFunction();
