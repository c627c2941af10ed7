/*
 * Tracks one upgrade type on one car: the level unlocked, the level fitted, a pending delivery as
 * an absolute date, and sub-part rarities per slot. Remaining delivery time is always worked out
 * again from DateTimeStore.Now, so the date survives save and load. The status moves to and from a
 * CarSave.Upgrade through Load and GetSave.
 */
using System;
using UnityEngine;

public class CarUpgradeStatus
{
    private int unlockedLevel;
    private int usedLevel;
    public bool isNew = false;
    private DateTime deliveryDate;
    public SubPartRarity[] subParts = new SubPartRarity[0];

    public int UnlockedLevel
    {
        get { return unlockedLevel; }
        set { unlockedLevel = value; }
    }

    public int UsedLevel
    {
        get { return usedLevel; }
        set
        {
            usedLevel = value;
            // Fitting the part up to the unlocked level clears the new-part flag.
            if (usedLevel == unlockedLevel)
            {
                isNew = false;
            }
        }
    }

    public int DeliverySeconds
    {
        get
        {
            // A date already in the past gives a negative span. The clamp turns it into 0, and
            // floor drops the fractions; for example, 12.7 s left reads as 12.
            float secondsLeft = (float)(deliveryDate - DateTimeStore.Now).TotalSeconds;
            secondsLeft = Mathf.Clamp(secondsLeft, 0, int.MaxValue);
            return Mathf.FloorToInt(secondsLeft);
        }
        set
        {
            // Reads DateTimeStore.Now, the clock that the getter counts down against too.
            deliveryDate = DateTimeStore.Now.AddSeconds(value);
        }
    }

    public bool IsBeingDelivered
    {
        get { return DeliverySeconds > 0; }
    }

    public void SetSubPartRarity(int slot, SubPartRarity rarity)
    {
        // Slots outside 0..SubPart.MaxSlot (4) are ignored without any error.
        if (slot > SubPart.MaxSlot || slot < 0)
        {
            return;
        }

        // The array grows to slot + 1 entries. Earlier rarities are kept, and new entries get the
        // enum's default value.
        if (subParts.Length <= slot)
            Array.Resize<SubPartRarity>(ref subParts, slot + 1);
        subParts[slot] = rarity;
    }

    public SubPartRarity GetSubPartRarity(int slot)
    {
        // A slot past the end of the array reads as None.
        return subParts.Length > slot ? subParts[slot] : SubPartRarity.None;
    }

    public void SetDelivery( int seconds )
    {
        // Adds to the time still left. With 30 s remaining, SetDelivery(60) gives 90 s from now.
        // With nothing pending, it gives 60 s.
        DeliverySeconds += seconds;
    }

    const char SaveSeparator = '.';

    public void Load(CarSave.Upgrade save)
    {
        unlockedLevel = save.unlockedLevel;
        usedLevel = save.usedLevel;
        bool confirmedDelivery = save.deliveryTicks > 0;
        // Ticks of 0 mean no delivery was pending when saved.
        deliveryDate = confirmedDelivery ? new DateTime(save.deliveryTicks) : DateTime.Now;

        // The array is shared with the save record, not copied.
        subParts = save.subPartRarities;

        // A delivery that was saved as pending but has since run out marks the upgrade as new.
        if (confirmedDelivery && DeliverySeconds <= 0)
        {
            isNew = true;
        }
    }

    public CarSave.Upgrade GetSave()
    {

        CarSave.Upgrade save = new CarSave.Upgrade
        {
            unlockedLevel = unlockedLevel,
            usedLevel = usedLevel,
            deliveryTicks = IsBeingDelivered ? deliveryDate.Ticks : 0,
            subPartRarities = subParts
        };
        return save;
    }

    private string GetTag()
    {
        return "[CarUpgradeStatus] ";
    }
}
