/// <summary>
/// Saved as ints; NotStartedCompat is an old value that TutorialManager.Load maps to NotStarted.
/// </summary>
public enum UpgradeTutorialStep
{
    NotStarted,
    NotStartedCompat,
    Started,
    Explained,
    Changed,
    Upgraded,
    Finished
}
