namespace Newsletter
{
    /// <summary>A recipient of a newsletter campaign.</summary>
    public class CampaignRecipient
    {
    }
}
