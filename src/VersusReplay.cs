using System;

/// <summary>
/// Another player's recorded race that a versus race is run against: who drove, in which car,
/// and the inputs to replay. Dummy replays have no input frames.
/// </summary>
[Serializable]
public class VersusReplay
{
    [Serializable]
    public class Replay
    {
        public string playerName;
        public int rating;
        public CarDescriptor carDescriptor;
        public CarInputFrame[] inputFrames;
    }

    public string id;
    public string facebookId;
    public Replay replay;
}
