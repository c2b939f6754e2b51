// STAND-IN for the imager maker's Azure.Image.Processing library, which no package registry
// serves. It holds only what CALTADEX.ImageLib.TIFF calls. The maker's header in TIFF tag 40092
// is taken here in a plain layout: UTF-8 text, one "Name=Value" field per line (lines without
// '=' are skipped). ImageInfoSapphire reads the field "DynamicBit" as an integer (0 if absent).
using System;
using System.Collections.Generic;
using System.Text;

namespace Azure.Image.Processing
{
    public class ImageInfoAIS
    {
        public Dictionary<string, string> Fields { get; } = new();

        public static ImageInfoAIS parse(byte[] header)
        {
            var info = new ImageInfoAIS();
            foreach (var line in Encoding.UTF8.GetString(header).Split('\n', '\r', '\0'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    info.Fields[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return info;
        }
    }

    public class ImageInfoSapphire : ImageInfoAIS
    {
        public int DynamicBit { get; private set; }

        public static new ImageInfoSapphire parse(byte[] header)
        {
            var info = new ImageInfoSapphire();
            foreach (var field in ImageInfoAIS.parse(header).Fields)
                info.Fields[field.Key] = field.Value;
            info.DynamicBit = info.Fields.TryGetValue("DynamicBit", out var bits) && int.TryParse(bits, out var n) ? n : 0;
            return info;
        }
    }

    public static class Formatting_AIS
    {
        // copies the header's fields into the page metadata under their names
        public static void populate(ImageInfoAIS info, Dictionary<string, object> metadata)
        {
            if (info == null) return;
            foreach (var field in info.Fields)
                metadata[field.Key] = field.Value;
        }
    }

    public static class Formatting_Sapphire
    {
        // as Formatting_AIS, and records the dynamic range in bits (the sample depth unless the
        // header extends it)
        public static void populate(ImageInfoSapphire info, int bitsPerSample, Dictionary<string, object> metadata)
        {
            if (info == null) return;
            Formatting_AIS.populate(info, metadata);
            metadata["DynamicBit"] = Math.Max(info.DynamicBit, bitsPerSample).ToString();
        }
    }
}
