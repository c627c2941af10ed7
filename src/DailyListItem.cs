/*
 * A list row for one daily race that shows the day, a cash or premium reward, the fuel cost and a
 * character picture, styled by DailyState. SetDaily fills these fields and stores the picture's
 * shared material, which SetPicGrayscale puts back when grayscale returns to zero. Any other value
 * writes to the renderer's own material instance. SetAnimatedBusted uses DOTween to fade in and
 * shrink a busted stamp while greying the picture, then shows the completion slot.
 */
using DG.Tweening;
using UnityEngine;

public class DailyListItem : ButtonListItem
{
	private const string DailyPrefabPath = "Prefabs/DailyListItem";

	public TextMesh rewardAmountDisplay;

	public GameObject fuelGroup;

	public TextMesh fuelDisplay;

	public SpriteRenderer completionPic;

	public GameObject completionSlot;

	public Transform rewardGroup;

	public SpriteRenderer charPic;

	/// <summary>
	/// The shared material from SetDaily; SetPicGrayscale restores it and compares against it.
	/// </summary>
	private Material charPicBaseMaterial;

	public GameObject bustedObject;

	private SpriteRenderer bustedPic;

	private Vector3 bustedInitialScale;

	public static DailyListItem CreateDaily()
	{
		return CreationHelper.Spawn<DailyListItem>(DailyPrefabPath);
	}

	public void SetDaily(DailyRaceData dailyRace, DailyState state)
	{
		nameDisplay.Refresh(nameDisplay.localizationId, dailyRace.day.ToString());
		itemId = dailyRace.day.ToString();
		Reward winReward = dailyRace.winReward;
		// Cash is shown when it is positive; otherwise the premium amount is shown, even if that
		// is zero.
		if (winReward.Cash > 0)
		{
			iconRenderer.sprite = MenuSprites.Instance.GetCurrencyIcon(MenuSprites.CurrencySpriteType.CashColor);
			rewardAmountDisplay.text = winReward.Cash.ToString("n0", FormatHelper.numberFormatter);
		}
		else
		{
			iconRenderer.sprite = MenuSprites.Instance.GetCurrencyIcon(MenuSprites.CurrencySpriteType.PremiumColor);
			rewardAmountDisplay.text = winReward.PremiumCurrency.ToString("n0", FormatHelper.numberFormatter);
		}
		// A one-character amount gives t = 1 and x = 0, while "1,000" gives t = 0.6 and x = -42.4;
		// Lerp clamps t, so texts of 11 or more characters stay at -106.
		rewardGroup.SetLocalPositionX(Mathf.Lerp(-106f, 0f, (11 - rewardAmountDisplay.text.Length) / 10f));
		fuelDisplay.text = dailyRace.fuelCost.ToString();
		// criminalPicIndex must be a valid index into dailyCharacters.
		charPic.sprite = MenuSprites.Instance.dailyCharacters[dailyRace.criminalPicIndex];
		// Captured before RefreshCompletion reads charPic.material.
		charPicBaseMaterial = charPic.sharedMaterial;
		RefreshCompletion(state);
	}

	public void RefreshCompletion(DailyState state)
	{
		switch (state)
		{
		case DailyState.Inactive:
			completionPic.sprite = null;
			// A dark tint marks a race that is not yet available.
			charPic.color = new Color(0.255f, 0.255f, 0.255f, 1f);
			bustedObject.SetActive(value: false);
			SetPicGrayscale(0f);
			completionSlot.SetActive(value: true);
			fuelGroup.SetActive(value: true);
			break;
		case DailyState.Active:
			completionPic.sprite = null;
			charPic.color = Color.white;
			bustedObject.SetActive(value: false);
			SetPicGrayscale(0f);
			completionSlot.SetActive(value: false);
			fuelGroup.SetActive(value: true);
			break;
		case DailyState.ActiveFailed:
			completionPic.sprite = MenuSprites.Instance.crossSprite;
			completionPic.color = Color.red;
			charPic.color = Color.white;
			bustedObject.SetActive(value: false);
			SetPicGrayscale(0f);
			completionSlot.SetActive(value: false);
			fuelGroup.SetActive(value: true);
			break;
		// A completed race shows a faded grey picture, the busted stamp and no fuel cost.
		case DailyState.Completed:
			completionPic.sprite = MenuSprites.Instance.checkSprite;
			completionPic.color = Color.white;
			charPic.color = new Color(1f, 1f, 1f, 0.313f);
			bustedObject.SetActive(value: true);
			SetPicGrayscale(1f);
			completionSlot.SetActive(value: true);
			fuelGroup.SetActive(value: false);
			break;
		case DailyState.Failed:
			completionPic.sprite = MenuSprites.Instance.crossSprite;
			completionPic.color = Color.white;
			charPic.color = Color.white;
			bustedObject.SetActive(value: false);
			SetPicGrayscale(0f);
			completionSlot.SetActive(value: true);
			fuelGroup.SetActive(value: true);
			break;
		// Unknown states only clear the completion sprite and leave the rest as it was.
		default:
			completionPic.sprite = null;
			break;
		}
	}

	public void SetAnimatedBusted()
	{
		completionPic.sprite = MenuSprites.Instance.checkSprite;
		charPic.color = Color.white;
		SetPicGrayscale(0f);
		completionSlot.SetActive(value: false);
		fuelGroup.SetActive(value: true);
		bustedObject.SetActive(value: true);
		bustedPic = bustedObject.GetComponent<SpriteRenderer>();
		bustedPic.SetSpriteAlpha(0f);
		bustedInitialScale = bustedPic.transform.localScale;
		// Drives Anim from 0 to 1 over one second after a half-second delay; the completion check
		// skips a slot that has already been destroyed.
		DOTween.To(Anim, 0f, 1f, 1f).SetDelay(0.5f).OnComplete(delegate
		{
			if (completionSlot)
			{
				completionSlot.SetActive(value: true);
			}
		});
	}

	private void Anim(float progress)
	{
		// Stops updating if the stamp renderer has been destroyed while the tween runs.
		if (!bustedPic)
		{
			return;
		}
		bustedPic.SetSpriteAlpha(progress);
		SetPicGrayscale(progress);
		// The stamp shrinks from twice its size at progress 0 to its initial size at 1.
		bustedObject.transform.localScale = bustedInitialScale * (2f - progress);
	}

	private void SetPicGrayscale(float grayscale)
	{
		// At zero, the per-renderer material is destroyed and the shared one is restored; Anim
		// ends at 1, so the picture stays grey.
		if (Mathf.Approximately(grayscale, 0f))
		{
			if (charPic.material != charPicBaseMaterial)
			{
				Object.Destroy(charPic.material);
				charPic.material = charPicBaseMaterial;
			}
		}
		else
		{
			// Reading material gives this renderer its own copy, so the stored shared material is
			// not changed.
			charPic.material.SetFloat("_GrayscaleFactor", grayscale);
		}
	}
}
