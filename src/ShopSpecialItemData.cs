using System;

/// <summary>
/// A special currency offer for some tiers, in variants: a variant is offered when the player's
/// cash and premium balances meet its conditions, else the default variant.
/// </summary>
[Serializable]
public class ShopSpecialItemData
{
    public int[] allowedTiers = new int[0];
    public Variant[] variants = new Variant[0];

    public bool ContainsId(string id)
    {
        return Array.Exists(variants, v => v.id == id);
    }

    [Serializable]
    public class Variant
    {
        public string id;
        public bool isDefault;
        public Reward reward;
        public string extra;
        public BoolOpType cashOp = BoolOpType.Ignored;
        public int cashValue;
        public BoolOpType premiumOp = BoolOpType.Ignored;
        public int premiumValue;

        /// <summary>
        /// Each balance is compared as "balance op value"; an Ignored operator always passes.
        /// </summary>
        public bool IsConditionSatisfied(int playerCash, int playerPremium)
        {
            return Compare(cashOp, playerCash, cashValue) && Compare(premiumOp, playerPremium, premiumValue);
        }

        private static bool Compare(BoolOpType op, int left, int right)
        {
            switch (op)
            {
                case BoolOpType.Equal: return left == right;
                case BoolOpType.NotEqual: return left != right;
                case BoolOpType.GreaterEqual: return left >= right;
                case BoolOpType.LesserEqual: return left <= right;
                case BoolOpType.Greater: return left > right;
                case BoolOpType.Lesser: return left < right;
                default: return true;
            }
        }
    }
}
