/// <summary>
/// Pages through the map tiers, one tier a page. A page change by the player shows that tier on
/// the map pane; a slow roll carries the map onto a newly unlocked tier.
/// </summary>
public class MapTierList : PagedHorizontalRoller
{
    /// <summary>
    /// The page ease runs at 0.2 * speedFactor of the distance a frame; this factor over the roll
    /// time lets the slow roll take about that many seconds at 60 frames a second.
    /// </summary>
    private const float SlowRollFactor = 0.38f;

    public MapPane control;

    private float normalSpeedFactor;

    public override void Init()
    {
        base.Init();
        pageCount = RaceManager.Instance.TierCount;
        normalSpeedFactor = speedFactor;
        SetOnPageChange(control.TierChanged);
    }

    public void SnapToCurrentElement()
    {
        currentCoord = end - pageWidth * currentPageIndex;
        ApplyMove();
    }

    public void SlowRoll(int index, float seconds)
    {
        speedFactor = SlowRollFactor / seconds;
        ForceCurrentElementIndex(index);
        this.Invoke(SlowRollFinished, seconds);
    }

    private void SlowRollFinished()
    {
        speedFactor = normalSpeedFactor;
        control.TierChanged(currentPageIndex + 1);
        control.SlowRollFinished();
    }
}
