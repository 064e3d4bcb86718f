namespace HubSet;

/// <summary>
/// How an input reaches an output: not at all, directly, or as the backup of another input.
/// </summary>
public enum RouteType
{
    NoRoute,
    Route,
    BackupRoute
}
