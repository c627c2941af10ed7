/*
 * Holds the upgrade levels and sub-part sockets of one upgrade type. DifferenceBetween adds up the
 * stat changes between two levels.
 */
using System;
using UnityEngine;

[Serializable]
public class UpgradeGroup
{
	public UpgradeType type;
	public Upgrade[] upgrades = new Upgrade[0];
	public SubPartSocket[] sockets = new SubPartSocket[0];

	public UpgradeGroup()
	{
		// Without an argument, the type defaults to Engine.
		this.type = UpgradeType.Engine;
	}

	public UpgradeGroup(UpgradeType type)
	{
		this.type = type;
	}

    public StatGroup DifferenceBetween(int startLevel, int endLevel)
    {
        if (startLevel == endLevel)
            return new StatGroup();

		// Going up from 1 to 3, step is +1 and upgrades[2] plus upgrades[3] are added. Going down
		// from 3 to 1, step is -1, endLevel becomes 2, and upgrades[3] and upgrades[2] are
		// subtracted. Either way, the level the walk starts from never contributes.
		int step = startLevel - endLevel > 0 ? -1 : 1;
        int level = step > 0 ? startLevel + step : startLevel;
		if (step < 0)
			endLevel -= step;
        StatGroup stats = new StatGroup();
		while (level != endLevel + step)
		{
            stats += upgrades[level].statChange * step;
			level += step;
		}
		return stats;
    }
}
