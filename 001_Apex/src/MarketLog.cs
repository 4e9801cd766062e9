/*
 * Logs market transactions keyed by id, ignoring duplicate ids.
 */
using JsonFx.Json;
using System.Collections.Generic;
using ClientSDK.Renrevel;

public class MarketLog
{
    public Dictionary<string, MarketTransaction> Transactions { get; private set; }

	public MarketLog() {
        Transactions = new Dictionary<string, MarketTransaction>();
	}

    /// <summary>
    /// Returns true when added; false when that id is already logged, keeping the first
    /// transaction.
    /// </summary>
    public bool AddTransaction(MarketTransaction transaction)
    {
        if (!Transactions.ContainsKey(transaction.Id))
        {
            Transactions.Add(transaction.Id, transaction);
            return true;
        }
        else
        {
            return false;
        }
    }
}
