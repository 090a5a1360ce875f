/*
 * Two states of a distance transform computation: still processing, or completed.
 */
namespace TMPro
{
    public enum Compute_DistanceTransform_EventTypes
    {
        Processing,
        Completed
    }

}
