/*
 * Immutable record wrapping one colorSpectrum_t value; instances compare equal when their values
 * match.
 */
using CALTADEX.ImageKit;

namespace CALTADEX.ImageCalibration.Gen.GenAction
{
    public record ColorScheme(colorSpectrum_t scheme)
    {

    }
}
