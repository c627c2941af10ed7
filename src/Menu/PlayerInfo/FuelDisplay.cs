/*
 * Shows fuel as a colored bar, a count and a low-fuel mark, or as a full bar with an infinity icon
 * when fuel is unlimited. AnimateForFuelLoss slides the background, then the main part, down with
 * DOTween. When the main move ends it refreshes player data, plays a sound and fires the particles
 * if any are set. A press opens the mechanic's fuel mode unless fuel is unlimited or a promotion
 * is being viewed.
 */
using DG.Tweening;
using UnityEngine;

namespace Menu.PlayerInfo
{
	public class FuelDisplay : NamespacedMonoBehaviour
	{
		public ColoredBar bar;

		public TextMesh countDisplay;

		public GameObject noFuelMark;

		public GameObject infinityPic;

		public Transform bg;

		public Transform main;

		public Color noninfColor;

		public Color infColor;

		public ParticleSystem particles;

		public void SetUnlimited()
		{
			bar.Set(1f);
			countDisplay.gameObject.SetActive(false);
			infinityPic.SetActive(true);
			noFuelMark.SetActive(false);
			bar.mainBar.GetComponent<Renderer>().material.color = infColor;
		}

		public void SetFuel(int currentFuel, int maxFuel)
		{
			if (currentFuel < 3)
			{
				// Below 3 fuel the first value is 0 and the unclamped ratio goes in the third
				// argument instead; for example, 2 of 10 passes 0.2 there.
				bar.Set(0f, 0f, (float)currentFuel / (float)maxFuel);
			}
			else
			{
				bar.Set(Mathf.Clamp01((float)currentFuel / (float)maxFuel));
			}
			countDisplay.text = currentFuel.ToString();
			countDisplay.gameObject.SetActive(true);
			infinityPic.SetActive(false);
			bar.mainBar.GetComponent<Renderer>().material.color = noninfColor;
			// The mark shows at 3 too, one step above the bar's low branch.
			noFuelMark.SetActive(currentFuel <= 3);
		}

		public void AnimateForFuelLoss()
		{
			bg.DOLocalMoveY(-50f, 0.2f);
			main.DOLocalMoveY(-25f, 0.2f).SetDelay(0.2f).OnComplete(AnimationRefreshVal);
			main.DOScale(Vector3.one * 1.1f, 0.2f).SetDelay(0.3f);
		}

		private void AnimationRefreshVal()
		{
			PlayerData.Refresh();
			MenuAudio.instance.PlayGratification();
			if (particles != null)
			{
				particles.Play();
			}
		}

		private void PressedAction()
		{
			if (!GameSessionInfo.isViewingPromotion && !PlayerData.UnlimitedFuel)
			{
				MenuControl.instance.ShowMechanic(MechanicPane.Mode.Fuel);
			}
		}
	}
}
