namespace Brivatec.Sdk
{
    public enum PurchaseStatus
    {
        Pending = 0,
        Completed = 1,
        Failed = 2
    }
}
