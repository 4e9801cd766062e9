using System;
using ClientSDK.Renrevel;
using UnityEngine;

/// <summary>
/// The in-game overlay: the selected hero with the player's score and cash, the wave (or the
/// countdown to the next one) and the notice of an enemy met for the first time. Hide and Show turn
/// its panels off and on.
/// </summary>
public class HUD : MonoSingleton<HUD>
{
    [Serializable]
    public class SelectedHeroPanel
    {
        public Transform TutorialAnchor;
        public GameObject ScoreAndCashContainer;
        public SpriteText Name;
        public SpriteText Health;
        public SpriteText Score;
        public SpriteText Cash;
    }

    public Camera UICamera;
    public SelectedHeroPanel SelectedHero;
    public SpriteText Wave;
    public SpriteText NewEnemy;

    /// <summary>
    /// Seconds the new enemy notice stays.
    /// </summary>
    public float NewEnemyTime = 5f;

    void Update()
    {
        Player player = Player.LocalPlayer;
        if (player)
        {
            SelectedHero.Score.Text = "Score " + player.Score;
            SelectedHero.Cash.Text = "$" + player.Cash;
        }

        HeroBase hero = InputHandler.Instance.SelectedHero;
        SelectedHero.Name.Text = hero ? hero.Stats.Name : "";
        SelectedHero.Health.Text = hero ? Mathf.CeilToInt(hero.Stats.Health) + "/" + Mathf.CeilToInt(hero.Stats.StartingHealth) : "";

        WaveManager waves = WaveManager.Instance;
        if (waves.CountingDown)
        {
            Wave.Text = "Wave " + (waves.TotalWaves + 1) + " in " + Mathf.CeilToInt(waves.TimeToNextWave);
        }
        else
        {
            Wave.Text = "Wave " + waves.TotalWaves + ", " + waves.EnemiesRemaining + " left";
        }
    }

    public void Hide()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void Show()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Names the zombien (by its model id) that the party has met for the first time.
    /// </summary>
    public void AnnounceNewEnemy(string zombienId)
    {
        Zombien model = DataCache.Find<Zombien>(zombienId);
        NewEnemy.Text = "New enemy: " + (model != null ? model.Name : zombienId);

        CancelInvoke("ClearNewEnemy");
        Invoke("ClearNewEnemy", NewEnemyTime);
    }

    private void ClearNewEnemy()
    {
        NewEnemy.Text = "";
    }
}
