/*
 * Serializable description of one versus-streak reward: its kind, the id naming its details, and a
 * quantity.
 */
using UnityEngine;
using System;

[Serializable]
public class VersusStreakReward
{
    public enum Variant
    {
        CurrencySoft,
        CurrencyHard,
        CurrencyVersus,
        Part,
        Blueprint,
        Lootbox,
        Car
    }

    public Variant variant;
    public string detailId;
    public int quantity;
}
