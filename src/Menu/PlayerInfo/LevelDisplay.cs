using UnityEngine;

namespace Menu.PlayerInfo
{
    /// <summary>
    /// The player's level and the progress to the next one. An animated rise of two levels runs the
    /// bar full twice before it stops at the new progress.
    /// </summary>
    public class LevelDisplay : NamespacedMonoBehaviour
    {
        public TextMesh levelText;
        public AnimatedProgressBar progressBar;

        private int level;

        public void SetLevelImmediate(int level, float progress)
        {
            this.level = level;
            levelText.text = level.ToString();
            progressBar.SetImmediate(progress);
        }

        public void SetLevel(int level, float progress)
        {
            progressBar.SetAnimated(progress + (level - this.level));
            this.level = level;
            levelText.text = level.ToString();
        }
    }
}
