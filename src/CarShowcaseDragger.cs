/*
 * Turns touches on this touchable into drag deltas for a CarShowcase, scaled to a 1024×768
 * reference so that drag speed matches across resolutions.
 */
using UnityEngine;

public class CarShowcaseDragger : Touchable
{
	public CarShowcase carShowcase;

	private Vector2 lastTouchPos;

	private Vector2 normalizationFactor;

	private void Awake()
	{
		// On a 2048-pixel-wide screen, x becomes 0.5, so the same finger travel counts half as
		// much.
		normalizationFactor = new Vector2(1024f / (float)Screen.width, 768f / (float)Screen.height);
		// A zero factor would stop every drag, so it falls back to 1.
		if (Mathf.Approximately(normalizationFactor.x, 0f))
		{
			normalizationFactor.x = 1f;
		}
		if (Mathf.Approximately(normalizationFactor.y, 0f))
		{
			normalizationFactor.y = 1f;
		}
	}

	public override void OnTouchDown()
	{
		base.OnTouchDown();
		lastTouchPos = Input.mousePosition;
		carShowcase.Pressed();
	}

	public override void OnTouchUp()
	{
		base.OnTouchUp();
		carShowcase.Released();
	}

	public override void OnTouchDrag()
	{
		base.OnTouchDrag();
		Vector2 delta = (Vector2)Input.mousePosition - lastTouchPos;
		delta.x *= normalizationFactor.x;
		delta.y *= normalizationFactor.y;
		carShowcase.Dragged(delta);
		// Storing the position after each drag makes every delta cover only the movement since the
		// last call.
		lastTouchPos = Input.mousePosition;
	}
}
