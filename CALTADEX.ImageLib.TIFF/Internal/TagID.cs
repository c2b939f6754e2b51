namespace CALTADEX.ImageLib.TIFF.Internal
{
    // TIFF tag numbers. The metadata of a page keeps each tag's value under this number as text.
    internal enum TagID
    {
        ImageWidth = 256,
        ImageLength = 257,
        BitsPerSample = 258,
        Compression = 259,
        PhotometricInterpretation = 262,
        ImageDescription = 270,
        Make = 271,
        Model = 272,
        StripOffsets = 273,
        SamplesPerPixel = 277,
        RowsPerStrip = 278,
        StripByteCounts = 279,
        MinSampleValue = 280,
        MaxSampleValue = 281,
        XResolution = 282,
        YResolution = 283,
        PlanarConfiguration = 284,
        GreyResponseUnit = 290,
        GreyResponseCurve = 291,
        ResolutionUnit = 296,
        Software = 305,
        DateTime = 306,
        Predictor = 317,
        TileWidth = 322,
        ExtraSamples = 338,
        MolecularDynamicsFileTag = 33445,
        MolecularDynamicsScalePixel = 33446,
        MolecularDynamicsPreparationDate = 33450,
        MolecularDynamicsPreparationTime = 33451,
        MolecularDynamicsFileUnits = 33452,
        MelanieOD = 36864,
        AzureImageInfo = 40092,
        MimeraHash = 65280,
        // private tag holding the image's edit history
        TL_ED_HISTORY = 65281,
        // not a tag in the file: the reader records where the Mimera hash's bytes lie under this
        // number, outside the 16-bit range so that no tag in a file can share it
        MimeraHashLocation = 0x1FF00,
    }
}
