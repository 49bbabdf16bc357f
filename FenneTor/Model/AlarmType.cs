namespace FenneTor.Model
{
    /// <summary>
    /// Device, Threshold and Diagnostics match AlarmModel.type "D", "T" and "G".
    /// </summary>
    public enum AlarmType
    {
        Device,
        Threshold,
        Diagnostics,
        All
    }
}
