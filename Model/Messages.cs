/*
 * Message identifiers with fixed integer values, so each name keeps its number.
 */
namespace Model
{
    public enum Messages
    {
        MainWindow = 0,
        SetupWindow = 1,
        UpdateAreas = 2,
        UpdateList = 3,
        SyncSelectedDevices = 4,
        SyncLocalDevices = 5
    }
}
