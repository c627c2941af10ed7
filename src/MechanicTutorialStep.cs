/// <summary>
/// Saved as ints and compared: None must stay lowest and Done highest.
/// </summary>
public enum MechanicTutorialStep
{
    None,
    Started,
    Explained,
    Finished,
    Done
}
