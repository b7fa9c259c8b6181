/// <summary>
/// What a session deck card reports to its deck (DeckCardEventArgs.CardEvent); None means nothing
/// happened.
/// </summary>
public enum DeckCardEvents
{
    None = 0,
    Press,
    Select,
    Deselect,
    Info,
    InfoTablet,
    UnInfo,
}
