namespace CalveLin.TherapyDataContainers.PTD.Statistics
{
    /// <summary>
    /// A statistic that a therapy session carries: a histogram or a trend summary.
    /// </summary>
    public abstract class SessionStatisticData
    {
    }
}
