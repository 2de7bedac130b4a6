namespace MDSM22_Monitor
{
    /// <summary>
    /// Protocol selector for MDSM22 and EDA devices
    /// </summary>
    public enum ProtocolType
    {
        MDSM22 = 0,
        EDA = 1
    }
}
