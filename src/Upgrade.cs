/*
 * Data for one level of an upgrade type: price, stat change, rank modifier, XP and delivery
 * settings.
 */
using System;
using UnityEngine;

[Serializable]
public class Upgrade
{
	public int level;
	public Price price;
	public StatGroup statChange;
    public int rankModifier;
	public string description = "upgrade_stock";
	public int deliveryDelay;
	public int deliverySkipCost;
    public int xp;

	public bool HasDelivery()
	{
		// A positive delay makes SetOwnedUpgradeStage start a delivery instead of fitting the part
		// at once.
		return deliveryDelay > 0;
	}
}
