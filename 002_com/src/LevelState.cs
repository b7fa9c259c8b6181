using com.fenbenix.td.model;

/// <summary>
/// Level statuses as the level select map names them (values of LevelStatistic.Statuses,
/// compared with the int Status).
/// </summary>
public enum LevelState
{
    New = LevelStatistic.Statuses.New,
    Unlocked = LevelStatistic.Statuses.Seen
}
