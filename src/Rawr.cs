/// <summary>
/// Holds a single string field, initialized to "RAWR".
/// </summary>
public class Rawr
{
	public string baw = "RAWR";
}
