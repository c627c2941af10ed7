/*
 * Sets a bar's width by scaling its x scale to a fraction of the scale it started with, either at
 * once or animated over about one second. Values wrap into [0,1) with Mathf.Repeat, so an
 * animation past 1 runs the bar back from empty. Init records the starting scale only once, and
 * SetImmediate calls it so it also works before Awake.
 */
using UnityEngine;

namespace Menu.PlayerInfo
{
	public class AnimatedProgressBar : NamespacedMonoBehaviour
	{
		private float val;

		private float prevVal;

		private float nextVal;

		private float targetVal;

		private bool isWrappingAround;

		private float animProgress;

		private bool isBeingAnimated;

		public Transform bar;

		private Vector3 barInitialScale;

		private bool initialized;

		private float speed = 1f;

		private void Awake()
		{
			Init();
		}

		private void Init()
		{
			if (!initialized)
			{
				base.enabled = isBeingAnimated;
				barInitialScale = bar.localScale;
				initialized = true;
			}
		}

		public void SetImmediate(float newVal)
		{
			Init();
			base.enabled = false;
			val = newVal;
			Refresh();
		}

		public void SetAnimated(float newVal)
		{
			animProgress = 0f;
			nextVal = newVal;
			prevVal = val;
			base.enabled = true;
		}

		private void Update()
		{
			if (animProgress < 1f)
			{
				animProgress += Time.deltaTime * speed;
				// For example, going from 0.8 to 1.3 at progress 0.5 lerps to 1.05, which the bar
				// shows as 0.05.
				val = Mathf.Repeat(Mathf.Lerp(prevVal, nextVal, animProgress), 1f);
				Refresh();
			}
			else
			{
				StopAnimation();
			}
		}

		public void StopAnimation(bool forced = false)
		{
			if (base.enabled || forced)
			{
				val = Mathf.Repeat(nextVal, 1f);
				base.enabled = false;
				Refresh();
			}
		}

		private void Refresh()
		{
			bar.localScale = new Vector3(barInitialScale.x * val, barInitialScale.y, barInitialScale.z);
		}
	}
}
