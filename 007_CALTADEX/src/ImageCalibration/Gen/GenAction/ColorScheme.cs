using ImageCalLib;
using ImageCalLib.GenModel;
using CALTADEX.ImageKit;
using static CALTADEX.ImageKit.dCal;
using static CALTADEX.ImageKit.dKit;
using static CALTADEX.ImageKit.util;

namespace CALTADEX.ImageCalibration.Gen.GenAction
{
    /// <summary>
    /// Equality follows the scheme value; the property is init-only, so changing it needs a new
    /// record.
    /// </summary>
    public record ColorScheme(colorSpectrum_t scheme)
    {

    }
}
