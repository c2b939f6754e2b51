/*
 * Persists the list of step wedges and the default wedge index as JSON in the user's application
 * data folder. Read falls back to a shared empty registry with default -1 when the file is missing
 * or deserialises to null, and Write replaces the whole file.
 */
namespace CALTADEX.ImageCalibration.Gen
{
	using System.IO;
	using System.Text.Json;

	public class StepWedgeRegistry
    {
		private static string Filename => Path.Combine(
									System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
									@"stepwedgeregistry.json");

		public CalibrationMap[] StepWedges { get; set; } = null!;

		public int DefaultWedge { get; set; }

		private static readonly StepWedgeRegistry EmptyRegistry =
			new StepWedgeRegistry() { DefaultWedge = -1, StepWedges = [] };

		public static StepWedgeRegistry Read()
		{
			// The fallback is one shared instance with settable properties, so a caller that
			// modifies it changes what later failed reads return.
			return File.Exists(Filename) ? (JsonSerializer.Deserialize(File.ReadAllText(Filename), typeof(StepWedgeRegistry)) as StepWedgeRegistry) ?? EmptyRegistry : EmptyRegistry;
		}

		public static void Write(CalibrationMap[] wedges, int defWedge)
		{
			// File.OpenWrite does not truncate, so the file is deleted first; otherwise shorter
			// JSON written over a longer file would leave stale trailing bytes.
			if (File.Exists(Filename))
			{
				File.Delete(Filename);
			}

			using var jsonStream = File.OpenWrite(Filename);
			using var jsonWriter = new Utf8JsonWriter(jsonStream);
			StepWedgeRegistry registry = new StepWedgeRegistry()
				{ DefaultWedge = defWedge, StepWedges = wedges };
			JsonSerializer.Serialize(jsonWriter, registry, typeof(StepWedgeRegistry));
		}
	}
}
