/*
 * Holds one placement status value, PlacementOverrideConflicted, numbered 7.
 */
namespace PELTAFEN.Android
{
    public enum PlacementStatus
    {
        PlacementOverrideConflicted = 7
    }
}
