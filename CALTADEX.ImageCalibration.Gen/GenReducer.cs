/*
 * Computes the next generator state from the current state and a dispatched action as a pure
 * function: every branch builds a new record with with-expressions, and any unrecognised action
 * returns the state unchanged.
 */
namespace CALTADEX.ImageCalibration.Gen
{
	public static class GenReducer
	{
		public static GenState Reducer(GenState s, object action)
		{
			// Application positions are cleared on a new image and on UseWedge, and a new wedge
			// list resets the calibration to empty while keeping the image filename; the renderer
			// only draws positions whose count matches the wedge's step count.
			return action switch
			{
				GenAction.ImagePath ipath
					=> s with {
						ImagePath = ipath.path,
						Calibration = s.Calibration with {
							Application = [],
							WedgeImageFilename = ipath.path
						}
					},
				GenAction.AvailableWedges ws
					=> s with {
						AvailableWedges = ws.wedges,
						Calibration = Calibration.Empty() with {
							WedgeImageFilename = s.Calibration.WedgeImageFilename
						}
					},
				GenAction.WedgeApplication app
					=> s with { Calibration = s.Calibration with { Application = app.application } },
				GenAction.Sidebar bar
					=> s with { Sidebar = bar.sidebarName },
				GenAction.CurveType curve
					=> s with { Calibration = s.Calibration with { CurveType = curve.curve } },
				GenAction.UseWedge useWedge
					=> s with { Calibration = s.Calibration with { Map = useWedge.wedge, Application = [] } },
				GenAction.IntersectOrigin intersect
					=> s with {Calibration = s.Calibration with {IntersectOrigin = intersect.intersectOrigin}},
				GenAction.ColorScheme scheme
					=> s with { ColorScheme = scheme.scheme },
				_
					=> s
			};
		}
	}
}
