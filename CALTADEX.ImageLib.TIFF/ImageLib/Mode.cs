namespace CALTADEX.ImageLib
{
    public static class Mode
    {
        // when on, readers take the calibration of gel files (Melanie OD, Molecular Dynamics, .gel)
        public static bool ParseGEL { get; set; }
    }
}
