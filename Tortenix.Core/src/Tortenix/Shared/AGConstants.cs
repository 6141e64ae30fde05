namespace Tortenix.Shared
{
    /// <summary>
    /// Codes of the sync with the server. The values follow the numbers the other copy of
    /// SyncManagerService compares in the same places (-1..-5, iterations 0..3, OptionenWeb status 3).
    /// </summary>
    public static class AGConstants
    {
        public enum SyncServerOfflineAppDaten
        {
            UserLoginFailed = -1,
            NoLicense = -2,
            ChecklistNotLoaded = -3,
            DataExistsForStoreIdServer = -4,
            SyncInProgress = -5
        }

        public enum SyncPhase
        {
            CreateDeleteInfo = 0,
            Create = 1,
            Update = 2,
            CreateFi = 3
        }

        public enum OptionenWebPosBereich
        {
            Anmeldung = 3
        }
    }

    /// <summary>
    /// Values of Zusatzfelder.Art.
    /// </summary>
    public enum EnumViewTyp
    {
        normale_Zusatzfelder = 0,
        normale_Zusatzfelder_als_Liste = 1,
        Unterschriften = 2
    }

    /// <summary>
    /// Zusatzfelder.Art as the other DBManager copy names it.
    /// </summary>
    public static class Field
    {
        public enum Type
        {
            EingabeFeld = 0,
            Risikoergebnis = 1,
            Unterschrift = 2
        }
    }
}
