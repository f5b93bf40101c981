namespace Model
{
    /// <summary>
    /// Marks the outputs of sensor devices.
    /// </summary>
    public interface Sensor
    {
    }
}
