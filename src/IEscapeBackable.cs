/// <summary>
/// Handles the device's back key while registered with EscapeButtonHandler.
/// </summary>
public interface IEscapeBackable
{
    void EscapeButtonAction();
}
