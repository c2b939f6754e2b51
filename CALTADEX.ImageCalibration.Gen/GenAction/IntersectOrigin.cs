/*
 * Immutable record wrapping one bool; instances compare equal when their flags match.
 */
namespace CALTADEX.ImageCalibration.Gen.GenAction
{
    public record IntersectOrigin(bool intersectOrigin)
    {
    }
}
