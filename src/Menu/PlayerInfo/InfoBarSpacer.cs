using UnityEngine;

namespace Menu.PlayerInfo
{
    /// <summary>
    /// Spreads the bar's groups evenly across the screen width, each in the middle of an equal
    /// slot; e.g. three groups on a 768 wide screen sit at -256, 0 and 256.
    /// </summary>
    public class InfoBarSpacer : NamespacedMonoBehaviour
    {
        private const float CamSize = 384f;

        public Transform[] groups;

        public void Refresh()
        {
            float visibleWidth = CamSize * Device.UIRange * 2;
            float slotWidth = visibleWidth / groups.Length;
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i].SetLocalPositionX(slotWidth * (i + 0.5f) - visibleWidth / 2);
            }
        }
    }
}
