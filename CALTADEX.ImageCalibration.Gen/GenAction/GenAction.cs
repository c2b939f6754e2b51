/*
 * Immutable single-value records: an image path, a wedge list, a point set, a sidebar name, a
 * curve type or a chosen wedge.
 */
namespace CALTADEX.ImageCalibration.Gen.GenAction;

public record ImagePath (string path);
public record AvailableWedges (CalibrationMap[] wedges);
public record WedgeApplication(System.Drawing.Point[] application);
public record Sidebar (string sidebarName);
public record CurveType (CALTADEX.ImageCalibration.CurveType curve);
public record UseWedge (CalibrationMap wedge);
