/*
 * Holds the tutorial pointer objects placed across menu screens and switches them on or off as the
 * tutorial advances. Start subscribes Refresh to TutorialManager.StepChangedEvent and OnDestroy
 * removes it, so each step change rebuilds visibility from the current tutorial state. Awake
 * stores the component in a public static field. SetForRaceWillStart is called on its own to place
 * the race cost pointer.
 */
using System;
using UnityEngine;

public class MenuTutorialItems : MonoBehaviour
{
    public static MenuTutorialItems instance;

    //Dealer
    public GameObject dealerGoBack;
    public GameObject dealerCarSwitch;
    public GameObject dealerColorSwitch;
    public GameObject dealerBuy;
    
    //Maps
    public GameObject goMap;
    public GameObject goRace;

    public GameObject raceCosts;
    public GameObject getMoneyForUpgrades;
    public GameObject goUpgrades;

    public GameObject mapBack;

    // Customize
    public GameObject customizeColor;
    public GameObject customizeDecal;
    public GameObject customizeBuy;
    public GameObject customizeLeave;

    //Mechanic
    public GameObject mechanicBuy;
    public GameObject mechanicLeave;

    //Upgrade
    public GameObject upgradeBuy;
    public GameObject upgradeEngine;
    public GameObject upgradeChange;
    public GameObject upgradeLeave;

    public Transform[] raceCostsSlots;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        TutorialManager.StepChangedEvent += Refresh;
    }

    public void Refresh()
    {
        // Hides the dealer, map and race pointers first so each step only needs to turn on its
        // own. The customize, mechanic and upgrade-screen pointers are left as they are.
        goRace.SetActive(false);
        dealerGoBack.SetActive(false);
        dealerCarSwitch.SetActive(false);
        dealerColorSwitch.SetActive(false);
        dealerBuy.SetActive(false);
        raceCosts.SetActive(false);
        goMap.SetActive(false);
        getMoneyForUpgrades.SetActive(false);
        goUpgrades.SetActive(false);

        // Once the upgrade tutorial reaches Explained, only goUpgrades and mapBack are shown and
        // the step switch is skipped, so the other pointers stay hidden.
        bool upgradesShouldBeShown = TutorialManager.Instance.UpgradeStep == UpgradeTutorialStep.Explained;
        goUpgrades.SetActive(upgradesShouldBeShown);
        mapBack.SetActive(upgradesShouldBeShown);

        if (!upgradesShouldBeShown)
        {
            // dealerGoBack appears only during the zone race steps, and steps that list no
            // pointers leave everything hidden.
            switch (TutorialManager.Instance.Step)
            {
                case TutorialStep.ZeroRacesAfterRanking:
                case TutorialStep.OneRaceAfterRanking:
                case TutorialStep.TwoRacesAfterRanking:
                case TutorialStep.InitialOpponentRace:
                case TutorialStep.InitialOpponentRaceLost:
                case TutorialStep.BuyCar:
                case TutorialStep.BuyCarReceivedMoney:
                case TutorialStep.NotStarted:
                case TutorialStep.ChooseName:
                case TutorialStep.Start:
                case TutorialStep.SoloRace:
                    break;

                case TutorialStep.ZoneRace:
                case TutorialStep.ZoneRaceExplained:
                case TutorialStep.ZoneRaceStarted:
                    dealerGoBack.SetActive(true);
                    goMap.SetActive(true);
                    goRace.SetActive(true);
                    break;

                case TutorialStep.BossRace:
                case TutorialStep.BossRaceExplained:
                    goMap.SetActive(true);
                    goRace.SetActive(true);
                    break;
                case TutorialStep.BossRaceWon:
                case TutorialStep.BossRaceLost:
                    break;

                case TutorialStep.ZoneRaceWon:
                case TutorialStep.ZoneRaceLost:
                case TutorialStep.InfluenceRace:
                case TutorialStep.InfluenceRaceExplained:
                    goMap.SetActive(true);
                    goRace.SetActive(true);
                    break;
                case TutorialStep.VisitMechanic:
                case TutorialStep.VisitMechanicExplained:
                    goMap.SetActive(true);
                    break;

                case TutorialStep.InfluenceRaceWon:
                case TutorialStep.DailyRace:
                case TutorialStep.DailyRaceExplained:
                    goMap.SetActive(true);
                    goRace.SetActive(true);
                    break;
                case TutorialStep.TutorialFinished:
                    break;
                default:
                    // A step not listed above throws with the step name, so new TutorialStep
                    // values must be added to this switch.
                    throw new ArgumentOutOfRangeException(TutorialManager.Instance.Step.ToString());
            }
        }
    }

    public void SetForRaceWillStart()
    {
        raceCosts.SetActive(true);
        // Places the cost pointer at each active slot in array order, so when several are active
        // the last one decides. Inactive or destroyed slots are skipped.
        foreach (var tr in raceCostsSlots)
        {
            if (tr && tr.gameObject.activeInHierarchy)
            {
                raceCosts.transform.SetPositionXY(tr.position);
            }
        }
        // Stays hidden until the next Refresh sets it again for the current step.
        goRace.SetActive(false);
    }

    private void OnDestroy()
    {
        TutorialManager.StepChangedEvent -= Refresh;
    }
}
