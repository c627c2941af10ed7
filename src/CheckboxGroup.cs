/*
 * Lays out a row of checkboxes centred on this object, shows the first checkmarks, and later plays
 * a clip on the checkbox that follows the last shown mark.
 */
using UnityEngine;

public class CheckboxGroup : MonoBehaviour
{
	public SpriteRenderer[] checkmarks;

	public GameObject[] checkboxes;

	public AnimationClip animClip;

	public float checkmarkWidth = 90f;

	private int checkmarkCount;

	public float AnimTime => 0.55f;

	public void Set(int checkboxCount, int checkmarkCount)
	{
		this.checkmarkCount = checkmarkCount;
		// Three boxes of width 90 start at -90, giving positions -90, 0 and 90.
		float startX = (0f - (float)Mathf.Max(checkboxCount - 1, 0)) * checkmarkWidth / 2f;
		int i;
		for (i = 0; i < checkboxCount; i++)
		{
			checkboxes[i].SetActive(true);
			checkboxes[i].transform.localPosition = new Vector3(startX + (float)i * checkmarkWidth, 0f, 0f);
		}
		for (; i < checkboxes.Length; i++)
		{
			checkboxes[i].SetActive(false);
		}
		// Both counts must not exceed their array lengths, or indexing throws.
		for (i = 0; i < checkmarkCount; i++)
		{
			checkmarks[i].enabled = true;
		}
		for (; i < checkmarks.Length; i++)
		{
			checkmarks[i].enabled = false;
		}
	}

	public void AnimateForNext(float delay)
	{
		this.Invoke(AnimateForNext, delay);
	}

	public void AnimateForNext()
	{
		// Animates the box right after the last shown mark and adds a new Animation component each
		// time this runs.
		Animation animation = checkboxes[checkmarkCount].AddComponent<Animation>();
		animation.AddClip(animClip, animClip.name);
		animation.clip = animClip;
		animation[animClip.name].speed = 2f;
		animation.Play();
	}
}
