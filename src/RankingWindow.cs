using System.Collections.Generic;
using System.Text;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The ranking ladder of a tier: the rivals of its ranking races from the top down with their
/// ratings, and the player's place among them, which climbs one rival per won race.
/// </summary>
public class RankingWindow : Window, IEscapeBackable
{
    public TMLocalizedLabel titleDisplay;
    public TextMesh ladderDisplay;

    public void ShowFor(int tier)
    {
        InfluenceRaceGroup group = RaceManager.Instance.GetTierData(tier).influenceRaceGroup;
        titleDisplay.Refresh("ranking_title", tier.ToString());

        // Rivals not yet beaten stand above the player, the beaten ones below.
        List<string> rows = new List<string>();
        for (int i = group.MaxStep - 1; i >= group.CurrentStep; i--)
        {
            rows.Add(GetRow(group.races[i].opponent.Name, group.races[i].opponent.rating));
        }
        rows.Add(GetRow(PlayerData.Name, CarManager.Instance.CurrentPlayerCar != null ? CarManager.Instance.CurrentPlayerCar.GetRating() : 0));
        for (int i = group.CurrentStep - 1; i >= 0; i--)
        {
            rows.Add(GetRow(group.races[i].opponent.Name, group.races[i].opponent.rating));
        }

        StringBuilder ladder = new StringBuilder();
        for (int i = 0; i < rows.Count; i++)
        {
            ladder.Append(i + 1).Append(". ").Append(rows[i]).Append('\n');
        }
        ladderDisplay.text = ladder.ToString().TrimEnd('\n');

        Show();
    }

    private static string GetRow(string name, int rating)
    {
        return name + "  " + rating;
    }

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    private void HideAction()
    {
        Hide();
    }

    public void EscapeButtonAction()
    {
        Hide();
    }
}
