using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Represents a player in the game
/// </summary>
public class Player : BaseScript
{
    /// <summary>
    /// Event that gets invoked when the player gets or spends money
    /// </summary>
    public event Action<int> CashUpdated;

    /// <summary>
    /// Event that gets invoked when the player's score is augmented
    /// </summary>
    public event Action<int, float> ScoreUpdated;

    /// <summary>
    /// Occurs when we detect the player's data has been tampered.
    /// </summary>
    public event Action InvalidChecksum;
    
    /// <summary>
    /// Reference to the inventory object that stores this player's items
    /// </summary>
    public Inventory Inventory;

    private float _scoreMultiplier;
    private DateTime _start;
    private const float STREAK_MULTIPLIER = 0.1f;

    /// <summary>
    /// The player's cash count
    /// </summary>
    public int Cash { get; private set; }

    /// <summary>
    /// The player's score count
    /// </summary>
    public int Score { get; private set; }

    /// <summary>
    /// Initilizes an empty inventory for the player
    /// </summary>
    protected virtual void Awake()
    {
        if (this.Inventory == null)
        {
            this.Inventory = ObjMgr.CreateObjectWithComponent<Inventory>(transform);
        }
        
        _scoreMultiplier = 1;
        _start = DateTime.Now;
        // The checksum is taken after the start values are set, and each mutator updates it again
        // after changing state.
        _checksum = GetChecksum();
    }

    /// <summary>
    /// Increments the player's cash count and invokes an event
    /// </summary>
    /// <param name="amount">The amount of cash to increment by</param>
    public void EarnCash(int amount)
    {
        ValidateChecksum();
        // The lower bound is the current cash, so a negative amount leaves cash unchanged.
        Cash = Mathf.Clamp(Cash + amount, Cash, int.MaxValue);
        _checksum = GetChecksum();
        if (CashUpdated != null)
            CashUpdated(Cash);
    }

    /// <summary>
    /// Deducts cash from the player and invokes an event
    /// </summary>
    /// <param name="amount">The amount of cash to remove</param>
    public void SpendCash(int amount)
    {
        ValidateChecksum();
        // Cash never goes below zero and never rises, even if the amount is negative.
        Cash = Mathf.Clamp(Cash - amount, 0, Cash);
        _checksum = GetChecksum();
        if (CashUpdated != null)
            CashUpdated(Cash);
    }

    /// <summary>
    /// Increases the player's score and invokes the event, modified by the killstreak
    /// </summary>
    /// <param name="amount">The amount of score to reward</param>
    public void RewardScore(int amount)
    {
        ValidateChecksum();
        // The multiplier in use is the one before this reward increases it: with three rewards of
        // 100 in a streak, the score goes up by 100, 110, then 120.
        Score = Mathf.Clamp(Score + Mathf.FloorToInt(amount * _scoreMultiplier), Score, int.MaxValue);
        if (ScoreUpdated != null)
            ScoreUpdated(Score, _scoreMultiplier);

        CancelInvoke("ResetScoreMultiplier");
        // Each reward restarts the 5 second window; the streak resets only after 5 seconds without
        // a reward.
        Invoke("ResetScoreMultiplier", 5f);
        _scoreMultiplier += STREAK_MULTIPLIER;
        _checksum = GetChecksum();

        // For the score multiplier achievement
        AchievementTracker.Record("score_multiplier", Mathf.FloorToInt(_scoreMultiplier));
    }

    /// <summary>
    /// Resets the score multiplier to one time
    /// </summary>
    private void ResetScoreMultiplier()
    {
        ValidateChecksum();
        _scoreMultiplier = 1;
        _checksum = GetChecksum();
        if (ScoreUpdated != null)
            ScoreUpdated(Score, _scoreMultiplier);
    }

    private static Player _localPlayer;

    /// <summary>
    /// Returns a reference to the local player
    /// </summary>
    public static Player LocalPlayer
    {
        get
        {
            if (_localPlayer == null)
            {
                // Cached after the first search, so the scene is searched again only after the
                // cached player has been destroyed.
                _localPlayer = FindObjectOfType<Player>();
            }

            return _localPlayer;
        }
    }

    private string _checksum;
    private bool ValidateChecksum()
    {
        bool validated = GetChecksum() == _checksum;

        // A mismatch raises the event, but the caller carries on with the change either way.
        if (!validated && InvalidChecksum != null)
        {
            InvalidChecksum();
        }

        return validated;
    }

    private string GetChecksum()
    {
        // The salt includes the start time, so the same cash and score give a different checksum
        // for each session.
        string salt = string.Empty;
        salt += _start.Millisecond;
        salt += Cash;
        salt += _start.Second;
        salt += Score;
        salt += _start.Hour;
        salt += _scoreMultiplier;
        salt += _start.DayOfYear;

        using (var checksum = MD5.Create())
        {
            return BitConverter.ToString(
                checksum.ComputeHash(Encoding.UTF8.GetBytes(salt))
                ).Replace("-", string.Empty);
        }
    }
}
