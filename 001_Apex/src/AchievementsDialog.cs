/*
 * Builds the achievement list and completion summary from the account's public achievement log
 * each time the dialog is displayed. Configure only forwards its data to the base view, and
 * closing the dialog plays the negative menu sound.
 */
using UnityEngine;
using ClientSDK.Renrevel;

public class AchievementsDialog : BaseView<bool, bool>
{
    public SpriteText Completion;
    public UIScrollList List;
    public GameObject AchievementRowPrefab;

    public override void Configure(bool data)
    {
        base.Configure(data);
    }

    public override void OnDisplay()
    {
        //Start to generate the list
        var log = Account.Instance.PublicData.AchievementLog;
        int unlocked = 0;
        // Row counting starts at 1, so the first row has its background hidden and every second
        // row shows it, giving alternating stripes.
        int row = 1;
        foreach (var ach in log.Achievements)
        {
            if (ach.Value.Unlocked) //Unlocked
                unlocked++;
            var item = List.CreateItem(AchievementRowPrefab);
            AchievementRow script = item.gameObject.GetComponent<AchievementRow>();
            script.Load(ach.Value);
            script.Background.SetActive(row % 2 == 0);
            row++;
        }
        // Runs once after every row exists, so the list lays out the full set together.
        List.RepositionItems();

        // Percentage is floored, so 2 of 3 shows 66%. With no achievements it shows 0%.
        Completion.Text = unlocked + "/" + log.Achievements.Count + " Completed (" + (log.Achievements.Count == 0 ? 0 : Mathf.FloorToInt((float)unlocked / log.Achievements.Count * 100f)) + "%)";
    }

    public override void WillDestroy()
    {
        SoundManager.PlaySFX("General_Menu_Button_Negative");
    }
}
