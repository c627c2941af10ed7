/// <summary>
/// Customize tutorial progress; CustomizeCarPane lights an arrow for three of these steps.
/// </summary>
public enum CustomizeTutorialStep
{
    NotStarted,
    Started,
    ChangedColor,
    ChangedDecal,
    Finished
}
