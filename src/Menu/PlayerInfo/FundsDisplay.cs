/*
 * Keeps three number labels in step with the player's cash, premium and versus currency, either
 * snapping to the totals or counting toward them. A currency sound plays when any shown total
 * differs from the one recorded at the previous refresh. The versus label is optional.
 */
using UnityEngine;

namespace Menu.PlayerInfo
{
	public class FundsDisplay : NamespacedMonoBehaviour
	{
		public AnimatedDisplay cashDisplay;

		public AnimatedDisplay premiumDisplay;

		public AnimatedDisplay versusDisplay;

		private int lastCash;

		private int lastPremium;

		private int lastVersus;

		private bool firstUpdate = true;

		public void RefreshImmediate()
		{
			PlaySounds();
			cashDisplay.SetImmediate((int)PlayerData.Cash);
			premiumDisplay.SetImmediate((int)PlayerData.PremiumCurrency);
			if (versusDisplay != null)
			{
				versusDisplay.SetImmediate((int)PlayerData.VersusCurrency);
			}
		}

		public void Refresh()
		{
			PlaySounds();
			cashDisplay.SetAnimated((int)PlayerData.Cash);
			premiumDisplay.SetAnimated((int)PlayerData.PremiumCurrency);
			if (versusDisplay != null)
			{
				versusDisplay.SetAnimated((int)PlayerData.VersusCurrency);
			}
		}

		private void PlaySounds()
		{
			// The first refresh only records the totals, so the first values shown make no sound.
			// A drop in a total plays the same sound as a rise.
			if (!firstUpdate)
			{
				int cash = (int)PlayerData.Cash;
				int premium = (int)PlayerData.PremiumCurrency;
				int versus = (int)PlayerData.VersusCurrency;
				if (cash != lastCash || premium != lastPremium || (versusDisplay != null && versus != lastVersus))
				{
					MenuAudio.instance.PlayCurrencyUp();
				}
			}
			lastCash = (int)PlayerData.Cash;
			lastPremium = (int)PlayerData.PremiumCurrency;
			lastVersus = (int)PlayerData.VersusCurrency;
			firstUpdate = false;
		}
	}
}
