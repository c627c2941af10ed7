/*
 * Shows an integer in a text mesh with thousands grouping, either at once or counting from the old
 * value to a new one over about one second at speed 1. The component is enabled only while
 * counting, so Update runs just then.
 */
using UnityEngine;

namespace Menu.PlayerInfo
{
	public class AnimatedDisplay : NamespacedMonoBehaviour
	{
		public TextMesh display;

		private int val;

		private int prevVal;

		private int nextVal;

		private float animProgress;

		private bool isBeingAnimated;

		private float speed = 1f;

		private void Awake()
		{
			base.enabled = isBeingAnimated;
		}

		public void SetImmediate(int newVal)
		{
			base.enabled = false;
			val = newVal;
			Refresh();
		}

		public void SetAnimated(int newVal)
		{
			if (val != newVal)
			{
				animProgress = 0f;
				nextVal = newVal;
				prevVal = val;
				base.enabled = true;
			}
		}

		private void Update()
		{
			if (animProgress < 1f)
			{
				animProgress += Time.deltaTime * speed;
				// The cast truncates; for example, going from 0 to 100 at progress 0.555 gives
				// 55.5, shown as 55, and the last frame snaps to nextVal.
				val = (int)Mathf.Lerp(prevVal, nextVal, animProgress);
				Refresh();
			}
			else
			{
				val = nextVal;
				Refresh();
				base.enabled = false;
			}
		}

		public void StopAnimation()
		{
			if (base.enabled)
			{
				val = nextVal;
				base.enabled = false;
				Refresh();
			}
		}

		private void Refresh()
		{
			display.text = val.ToString("n0", FormatHelper.numberFormatter);
		}
	}
}
