// Stands in for Anti-Cheat Toolkit's ObscuredInt (CodeStage.AntiCheat.ObscuredTypes): a plain int
// value; nothing is hidden in memory here.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        private int value;

        private ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt obscured)
        {
            return obscured.value;
        }

        public static ObscuredInt operator ++(ObscuredInt obscured)
        {
            return obscured.value + 1;
        }

        public static ObscuredInt operator --(ObscuredInt obscured)
        {
            return obscured.value - 1;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
