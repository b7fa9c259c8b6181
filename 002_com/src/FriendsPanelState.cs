/// <summary>
/// Positions of the friends strip. The values are consecutive and ordered from closed to opened,
/// because FriendsPanelController moves one step at a time by adding or subtracting 1.
/// </summary>
public enum FriendsPanelState
{
    Closed = 0,
    Minimized = 1,
    Opened = 2,
}
