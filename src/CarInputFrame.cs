using System;

/// <summary>
/// One input of a recorded race: a gear shift, or the nitro, at a simulation step counted from
/// the launch. Replaying the inputs on the same car repeats the race exactly.
/// </summary>
[Serializable]
public class CarInputFrame
{
    public int step;
    public bool nitro;
}
