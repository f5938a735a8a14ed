/*
 * Field-only offer types. OfferData wraps an OfferInfo with a long timeToLive and a remaining
 * usage count. OfferInfo nests triggers, locations, UI data and SKUData entries, each SKU carrying
 * an OfferRule and one TextData.
 */
namespace Assets.Scripts.Network.Protocol.IAPs {
public class OfferData
{
    public string offerName;
    public OfferInfo origin;
    public long timeToLive;
    public int remainUsageCount;
}

public class OfferInfo
{
    public bool enabled;
    public System.Collections.Generic.List<OfferTriggerData> triggers;
    public System.Collections.Generic.List<string> locations;
    public OfferUIData ui;
    public SKUData[] skus;
    public string periodicBonusName;
}

public class OfferTriggerData
{
    /// <summary>
    /// The @ prefix lets the C# keyword serve as a field name. The name itself is event, which is
    /// also the key a by-name serializer uses.
    /// </summary>
    public string @event;
    public int every;
}

public class SKUData
{
    public string id;
    public OfferRule rule;
    public TextData ui;
}   

public class OfferRule
{
    public string type;
    public float mainBetMultiplier;
    public float freeBetMultiplier;
}

public class OfferUIData
{
    public string packUrl;
    public uint version;
    public TextData[] texts;
}

public class TextData
{
    public string elementId;
    public string text;
}
}
