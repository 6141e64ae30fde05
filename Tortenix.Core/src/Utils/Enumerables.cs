namespace Tortenix.Core.Utils
{
    public static class Enumerables
    {
        /// <summary>
        /// Pk.Status values (Constants.ChecklistStatusHistory).
        /// </summary>
        public enum StatusDb
        {
            StatusHistory = -20
        }

        /// <summary>
        /// OptionenWeb.Status of a settings profile (Enums.OptionenStatus.Allgemein).
        /// </summary>
        public enum OptionenWebPosTypen
        {
            Systemeinstellung = 3
        }
    }
}
