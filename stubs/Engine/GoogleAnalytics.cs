// Stand-in for the Google Analytics V4 plugin (GoogleAnalyticsV4 and its hit builders): hits are
// only printed.
using System.Globalization;

/// <summary>
/// In the real plugin, GoogleAnalyticsV4 is a MonoBehaviour whose instance is set when that
/// component wakes, so there it stays null until one exists in the scene.
/// </summary>
public class GoogleAnalyticsV4
{
    /// <summary>
    /// Never null: a plain object that lives for the whole process.
    /// </summary>
    public static readonly GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

    public void StartSession()
    {
        UnityEngine.Debug.Log("[GoogleAnalytics] StartSession");
    }

    public void LogEvent(EventHitBuilder builder)
    {
        UnityEngine.Debug.Log("[GoogleAnalytics] Event " + builder);
    }

    public void LogTransaction(TransactionHitBuilder builder)
    {
        UnityEngine.Debug.Log("[GoogleAnalytics] Transaction " + builder);
    }
}

public class EventHitBuilder
{
    private string _category;
    private string _action;
    private string _label;

    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        _category = eventCategory;
        return this;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        _action = eventAction;
        return this;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        _label = eventLabel;
        return this;
    }

    public override string ToString()
    {
        return "category=" + _category + " action=" + _action + (_label != null ? " label=" + _label : "");
    }
}

public class TransactionHitBuilder
{
    private string _transactionId;
    private string _affiliation;
    private double _revenue;
    private double _tax;
    private double _shipping;
    private string _currencyCode;

    public TransactionHitBuilder SetTransactionID(string transactionID)
    {
        _transactionId = transactionID;
        return this;
    }

    public TransactionHitBuilder SetAffiliation(string affiliation)
    {
        _affiliation = affiliation;
        return this;
    }

    public TransactionHitBuilder SetRevenue(double revenue)
    {
        _revenue = revenue;
        return this;
    }

    public TransactionHitBuilder SetTax(double tax)
    {
        _tax = tax;
        return this;
    }

    public TransactionHitBuilder SetShipping(double shipping)
    {
        _shipping = shipping;
        return this;
    }

    public TransactionHitBuilder SetCurrencyCode(string currencyCode)
    {
        _currencyCode = currencyCode;
        return this;
    }

    public override string ToString()
    {
        return "id=" + _transactionId + " affiliation=" + _affiliation +
               " revenue=" + _revenue.ToString(CultureInfo.InvariantCulture) +
               " tax=" + _tax.ToString(CultureInfo.InvariantCulture) +
               " shipping=" + _shipping.ToString(CultureInfo.InvariantCulture) +
               " currency=" + _currencyCode;
    }
}
