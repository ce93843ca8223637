namespace Cyvovo.Novapoint.Core.Licensing
{
    /// <summary>
    /// How the program is licensed. "undefined" means no mode was given.
    /// </summary>
    public enum NovapointLicenseModeEnum
    {
        undefined,
        StandAlone
    }
}
