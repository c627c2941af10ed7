/// <summary>
/// Steps of the nitro tutorial, from not started to finished.
/// </summary>
public enum NitroTutorialStep
{
    NotStarted,
    Started,
    Asked,
    Bought,
    Finished
}
