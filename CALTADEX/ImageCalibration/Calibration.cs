using System.Drawing;
using System.Text.Json;
using CALTADEX.Port;
using CALTADEX.Port.CurveData;

namespace CALTADEX.ImageCalibration;

/// <summary>
/// Saved and reloaded as JSON. A document without a Schema field gets the constructor default, V1.
/// </summary>
public record Calibration(
    string WedgeImageFilename,
    CalibrationMap Map,
    CurveType CurveType,
    bool IntersectOrigin,
    Point[] Application,
    Calibration.SchemaVersion Schema = Calibration.SchemaVersion.V1)
{

    // V1 Schema doesn't have a schema field, so if it isn't present we should assume it's the older version.
    // Therefore, we need to set this field as enum 1 here, instead of 0
    public const SchemaVersion SchemaCurrent = SchemaVersion.GxP2022;
    public enum SchemaVersion
    {
        V1,
        GxP2022
    }

    /// <summary>
    /// A new empty calibration carries the current schema. It has an empty filename and no
    /// application points.
    /// </summary>
    public static Calibration Empty()
    {
	    return new Calibration("", CalibrationMap.Empty(), CurveType.Quadratic, false, Array.Empty<Point>(), SchemaVersion.GxP2022);
    }

    public string ToJSON()
    {
        return JsonSerializer.Serialize(this);
    }

    /// <summary>
    /// Malformed text throws JsonException. A JSON "null" literal also returns null.
    /// </summary>
    public static Calibration? FromJSON(string str)
    {
        if (str == null)
        {
            return null;
        }
        return JsonSerializer.Deserialize<Calibration>(str);
    }
}

public record CalibrationMap(string Name, double[] Steps, string UnitName, string UnitSymbol)
{
    public static CalibrationMap Empty()
    {
        // "[None]" and "N/A" are shown as placeholders. Steps is empty.
        return new CalibrationMap("[None]", Array.Empty<double>(), "N/A", "N/A");
    }
}
