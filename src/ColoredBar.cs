/*
 * Draws up to three bar segments side by side, each scaled as a fraction of the main bar's
 * starting width and placed right after the previous one.
 */
using UnityEngine;

public class ColoredBar : MonoBehaviour
{
	public Transform mainBar;

	public Transform secondaryBar;

	public Transform tertiaryBar;

	private bool initialized;

	private Vector3 initialSize;

	private Vector3 initialPosition;

	private void Awake()
	{
		// Init runs only once, and Set calls it too, so Set works even before Awake.
		Init();
	}

	public void Init()
	{
		if (!initialized)
		{
			initialSize = mainBar.localScale;
			initialPosition = mainBar.localPosition;
			initialized = true;
		}
	}

	public void Set(float mainProgress)
	{
		Set(mainProgress, 0f, 0f);
	}

	public void Set(float mainProgress, float secondaryProgress, float tertiaryProgress)
	{
		Init();
		Vector3 scale = initialSize;
		scale.x = mainProgress * initialSize.x;
		mainBar.localScale = scale;
		// With a start x of 0, width 2 and main 0.5, the secondary starts at 1; a secondary of
		// 0.25 puts the tertiary at 1.5.
		secondaryBar.SetLocalPositionX(initialPosition.x + initialSize.x * mainProgress);
		scale.x = secondaryProgress * initialSize.x;
		secondaryBar.localScale = scale;
		tertiaryBar.SetLocalPositionX(initialPosition.x + initialSize.x * (mainProgress + secondaryProgress));
		scale.x = tertiaryProgress * initialSize.x;
		tertiaryBar.localScale = scale;
	}
}
