namespace CALTADEX.GxP.Lib
{
    /// <summary>
    /// The server's policy settings. Counts below 1 mean no rule.
    /// </summary>
    public record GxPSetup(int passwordExpireDays, int passwordMinLength, int passwordLockCount,
        bool passwordRequireMixedCase, bool passwordRequireNonalpha, bool passwordPreventRepeats,
        bool mandatoryApproveComment, bool requireQC, bool calibrationRequire);
}
