/*
 * Holds the player's private progress: tutorial steps, characters seen, promo codes, purchases and
 * session data. The constructor creates all of these empty, so callers need no null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PrivatePlayerState
{
    public string AnalyticsTrackingId { get; set; }
    public string LastUpdateDeviceId { get; set; }
    public string Picture { get; set; }
    
    public bool IsRegistered { get; set; }

    protected Dictionary<string, bool> _tutorialSteps;
    protected List<string> _zombiensSeenByUser;

    public PurchaseLog PurchaseLog { get; protected set; }

    public SessionTracker SessionTracker { get; protected set; }

    public string[] PromoCodes { get; protected set; }

    public bool AliasSet { get; set; }

    public PrivatePlayerState()
    {
        IsRegistered = false;
        PurchaseLog = new PurchaseLog();
        SessionTracker = new SessionTracker();
        PromoCodes = new string[] {};
        _tutorialSteps = new Dictionary<string, bool>();
        _zombiensSeenByUser = new List<string>();
    }

    public void GrantPromo(string id)
    {
        // Rebuilds the array with the id appended. Duplicates are not checked, so granting the
        // same id twice stores it twice.
        List<String> promoList = PromoCodes.ToList();
        promoList.Add(id);
        PromoCodes = promoList.ToArray();
    }

    public bool HasPromo(string id)
    {
        return PromoCodes.Contains(id);
    }

    public void RecordTutorialStep(string id)
    {
        _tutorialSteps[id] = true;
    }

    public bool HasSeenTutorialStep(string id)
    {
        // A step counts only if it was recorded as true; unknown ids return false without
        // throwing.
        return _tutorialSteps.ContainsKey(id) && _tutorialSteps[id];
    }
    
        public bool HasSeenCharacter(string id)
    {
        return _zombiensSeenByUser.Contains(id);
    }

    public void RecordCharacterSeen(string id) {
        // Keeps the list free of duplicates.
        if (HasSeenCharacter(id) == false) {
            _zombiensSeenByUser.Add(id);
        }
    }
}
