/*
 * Models a message sent by the server, read from JSON with its id from "_id" and its text from
 * "text". Icon and title come from the message type: only the customer-service type maps to
 * values, and any other type gives empty strings. Deleting a message asks the app client to accept
 * it on the server.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using ClientSDK.Renrevel;

public class ServerMessage : IMessage
{
    //---------------------------------------------------------------------------------------
    // Public const
    //---------------------------------------------------------------------------------------

    public const string MESSAGE_TYPE_CSR = "communication:csr";
    /// <summary>
    /// Type strings the server may send; only the CSR type changes the icon and title below.
    /// </summary>
    public const string MESSAGE_TYPE_ITEM_SOLD = "marketplace:item:sold";
    public const string MESSAGE_TYPE_ITEM_PURCHASED = "marketplace:item:purchased";
    public const string MESSAGE_TYPE_ITEM_CANCELED = "marketplace:item:canceled";
    public const string MESSAGE_TYPE_LADDER_MATCH = "ladder:match";
    public const string FB_PURCHASE_COMPLETE = "purchase:facebook:completed";

    //---------------------------------------------------------------------------------------
    // Static
    //---------------------------------------------------------------------------------------

    static private Dictionary<string, int> sDowngradeMessageMap;
    private static Dictionary<string, int> sDowngradeIconMap;


    //---------------------------------------------------------------------------------------
    // Setup
    //---------------------------------------------------------------------------------------

    public static event Action<IMessage[]> OnMessagesReceived;

    //---------------------------------------------------------------------------------------
    // API Data fields
    //---------------------------------------------------------------------------------------

    [JsonName("_id")]
    public string Id { get; private set; }
    public string Type { get; private set; }
    public string Icon { get
    {
        string icon = string.Empty;

        // Any other type, including null, leaves the empty string.
        switch (Type)
        {
            case ServerMessage.MESSAGE_TYPE_CSR:
                icon = "CSR";
                break;
        };

        return icon;
    }}

    [JsonName("text")]
    public string Message { get; private set; }

    public string Title { get
    {
        string title = string.Empty;

        switch (Type)
        {
            case ServerMessage.MESSAGE_TYPE_CSR:
                title = "Customer Service";
                break;
        };

        return title;
    }}

    /// <summary>
    /// Reports the message as handled without doing any work.
    /// </summary>
    public bool Process()
    {
        return true;
    }

    public void Delete()
    {
        // Removal goes through AcceptMessage, which sends this message's id with the current auth
        // token.
        AppController.AppClient.AcceptMessage(this);
    }

    //---------------------------------------------------------------------------------------
    // Data
    //---------------------------------------------------------------------------------------

    public ServerMessageData Data { get; private set; }

    /// <summary>
    /// Optional payload: reward products with quantities, and a market offer.
    /// </summary>
    public class ServerMessageData
    {
        public ProductDescription[] Rewards;
        public BaseMarketOffer Offer;

        public class ProductDescription
        {
            public string ProductId { get; private set; }
            public int Quantity { get; private set; }
        }
    }

    public class ServerMessageReward
    {
        public int Quantity;
        public string ProductId;
    };
}
