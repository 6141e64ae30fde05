/*
 * Reads master data and settings from the local SQLite database held in tortenixDB. It covers name
 * lookups filtered by the session's content language, lists and single rows of several tables, and
 * option values stored as OptionenWebPos rows under an OptionenWeb profile picked by its Status.
 * Almost every method follows one shape: take the shared locker, reopen the database if the
 * connection is null, run a parameterised query, and on any exception record DatabaseQueryFailed
 * in taskResult, call TaskResultHandling and return null. GetAllFi and GetPruefberichtDateiname
 * read settings through GetOptionenWebPos, so option rows decide branch sort order and report file
 * names. GetPruefberichtDateiname fills placeholders in a configured pattern with values gathered
 * from the Pk records it is given.
 */
using SQLite;
using Tortenix.Core.Database.Tables;
using System.Collections.Generic;
using System;
using Tortenix.Core.Services.Interfaces;
using System.Linq;
using Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Extensions;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : Tortenix.Core.Services.Interfaces.IDatabaseService
    {
        /// <summary>
        /// Holt eine Bezeichnung des Bundeslandes.
        /// </summary>
        /// <param name="idbk"></param>
        /// <returns></returns>
        public BK_Bez getBkBezByID(int idbk)
        {
            // Every database method locks the same locker object, so queries from different
            // threads run one at a time. C# locks are re-entrant, so a method holding the lock can
            // call another locked method on the same thread, as GetAllFi does with
            // GetOptionenWebPos.
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    // Reopening is tried before the query. If the connection is still null
                    // afterwards, the null-conditional call below yields null and this method
                    // returns null without recording an error of its own.
                    ReopenTortenixDatabase();
                }
                BK_Bez _return = null;
                try
                {
                    // IDSK is matched against the session's content language, so the same IDBK
                    // gives a different name row per language. No row comes back when the name
                    // exists only in another language.
                    _return = FirstOrDefault(tortenixDB?.Query<BK_Bez>("SELECT * FROM BK_Bez WHERE IDBK=? AND IDSK=? LIMIT 1", idbk, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    // The error is stored in taskResult before TaskResultHandling is called. The
                    // caller only gets null, the same value it gets when no row matches.
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Lädt alle Vorgangsliste aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<Vl> GetAllVl()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<Vl> _return = null;
                try
                {
                    // Only the ID column is read, so the other properties of each Vl keep their
                    // defaults until the loop below sets VL_Bez.
                    _return = tortenixDB?.Query<Vl>("SELECT ID FROM Vl");
                    if (_return != null)
                        foreach (Vl vl in _return)
                        {
                            // This runs one extra query per list entry, so 20 entries cost 21
                            // queries in total, all while holding the lock. Each name row carries
                            // only Bezeichnung, filtered to the session's content language. An
                            // entry with no name in that language gets an empty list.
                            vl.VL_Bez = tortenixDB?.Query<VL_Bez>("SELECT Bezeichnung FROM VL_Bez WHERE IDVL=? AND IDSK=?", vl.ID, sessionService.IDContentLanguage);
                        }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt eine Bezeichnung der Vorgangsliste nach ID.
        /// </summary>
        /// <param name="idvl"></param>
        /// <returns></returns>
        public VL_Bez getVlBezByID(int idvl)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                VL_Bez _return = null;
                try
                {
                    // Same language filter as the other name lookups. LIMIT 1 without ORDER BY
                    // returns an unspecified row if several share IDVL and IDSK.
                    _return = FirstOrDefault(tortenixDB?.Query<VL_Bez>("SELECT * FROM VL_Bez WHERE IDVL=? AND IDSK=? LIMIT 1", idvl, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt alle Messstellen aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<MD> GetAllMD()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<MD> _return = null;
                try
                {
                    // Only these four columns are read; any other property of MD stays at its
                    // default.
                    _return = tortenixDB?.Query<MD>("SELECT id,Bezeichnung,Nummer,Status FROM MD");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt eine Messstelle anhand der Datenbank-ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MD GetMDById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                MD _return = null;
                try
                {
                    // Looks up by the database id, while GetMDByNumber below looks up by the
                    // Nummer column; the two keys are not interchangeable.
                    _return = FirstOrDefault(tortenixDB?.Query<MD>("SELECT id,Bezeichnung,Nummer,Status FROM MD WHERE id=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt eine Messstelle anhand ihrer Nummer.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public MD GetMDByNumber(int number)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                MD _return = null;
                try
                {
                    // Nothing here requires Nummer to be unique. With LIMIT 1 and no ORDER BY,
                    // SQLite decides which of several matching rows comes back.
                    _return = FirstOrDefault(tortenixDB?.Query<MD>("SELECT id,Bezeichnung,Nummer,Status FROM MD WHERE Nummer=? LIMIT 1", number));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt alle Filialen aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<Fi> GetAllFi()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<Fi> _return = null;
                try
                {
                    //Gibt an ob in den WebPos-Einstellungen die Filialsortierung nach alphanumerischer Filialnummer eingestellt ist.
                    bool filalnummerAlphanumerisch = (GetOptionenWebPos("FilialnummerAlphanumerisch", 3)?.WertInt == 1);
                    // The sort key comes from the option FilialnummerAlphanumerisch in the profile
                    // with Status 3. Only a WertInt of exactly 1 selects NummerAlpha. A missing
                    // option (null from GetOptionenWebPos) or any other value falls back to the
                    // numeric Nummer. Both queries skip rows whose Statuspassiv is not 0.
                    if (filalnummerAlphanumerisch)
                        _return = tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ,Latitude,Longitude FROM Fi WHERE Statuspassiv = 0 order by NummerAlpha asc");
                    else
                        _return = tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ,Latitude,Longitude FROM Fi WHERE Statuspassiv = 0 order by Nummer asc");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt die Filiale nach Primärschlüssel ID aus der Tabelle Pk.
        /// </summary>
        /// <param name="idServer">PK ID</param>
        /// <returns></returns>
        public Fi GetFiByPK(int idServer)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                Fi _return = null;
                try
                {
                    // This is the first of two steps. The Pk row with the given server id supplies
                    // IDFi, which then selects the branch row. Only the idfi column of Pk is read.
                    Pk pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT idfi FROM pk WHERE idserver=?", idServer));
                    // Every column of Fi is read here. Unlike GetAllFi, this lookup has no
                    // Statuspassiv filter, so passive branches are returned too.
                    _return = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT * FROM Fi WHERE id=?", pk.IDFi));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt die Filiale nach ID aus der Tabelle Filiale.
        /// </summary>
        /// <param name="id">Datenbank-ID (Filiale)</param>
        /// <returns></returns>
        public Fi GetFiById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                Fi _return = null;
                try
                {
                    // Same query as the second step of GetFiByPK, but it takes the Fi id directly.
                    _return = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT * FROM Fi WHERE id=?", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt alle Arbeitsstellen aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<Rv> GetAllRv()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<Rv> _return = null;
                try
                {
                    // Ordered by Bezeichnung rather than Nummer.
                    _return = tortenixDB?.Query<Rv>("SELECT ID,Bezeichnung,Nummer FROM Rv order by Bezeichnung asc");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt einen Raum anhand der ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Rv GetRVbyID(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                Rv _return = null;
                try
                {
                    // Reads the same three columns as GetAllRv and returns null when no row has
                    // this ID.
                    _return = FirstOrDefault(tortenixDB?.Query<Rv>("SELECT ID,Bezeichnung,Nummer FROM Rv WHERE ID = ? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }

                return _return;
            }
        }

        /// <summary>
        /// Ermittelt den Dateinamen für den Prüfbericht. 
        /// Die Server-IDs der jeweiligen Vorlagen (Pk-Objekt) sollten in der übergebenen Liste enthalten sein.
        /// </summary>
        /// <param name="idServerPks">Server-IDs der jeweiligen Vorlagen (Pk-Objekt)</param>
        /// <param name="sortZuerstNeuestePrueflistennummer">Bei Prüfberichten sollen die Ausgaben nach der höchsten Prüflistennummer sortiert werden.</param>
        /// <param name="deckblattUndPruefberichtZusammenfassen">Wenn True, endet der Dateiname auf "_.PDF", sonst auf ".PDF".</param>
        /// <param name="vorlagenDateinamen">Eine Liste mit den Dateinamen der Vorlagen für die Pk-Objekte.</param>
        /// <returns></returns>
        public string GetPruefberichtDateiname(List<int> idServerPks, bool sortZuerstNeuestePrueflistennummer, bool deckblattUndPruefberichtZusammenfassen, List<string> vorlagenDateinamen = null)
        {
            // The file-name pattern comes from the option PruefberichtDateiNameBericht in the
            // default profile. If the option is missing, the pattern is empty, so the result is
            // only the suffix, ".PDF" or "_.PDF". This method takes no lock itself; each lookup it
            // calls takes the lock in turn.
            string _return = GetOptionenWebPos("PruefberichtDateiNameBericht")?.WertText ?? string.Empty;

            // These are the placeholders the pattern may contain. The value list below holds one
            // joined string per placeholder, in this same order: filiale, filialbezeichnung,
            // pruefart, ort, vorlagenDateinamen, vorlage, liste, datum, monat, tag.
            List<string> replacement = new List<string>() { "/1", "/2", "/3", "/4", "/5", "/6", "/7", "/8", "/9", "/01" };

            // A null list becomes empty, so the join for /5 yields an empty string.
            if (vorlagenDateinamen == null)
                vorlagenDateinamen = new List<string>();

            List<string> filiale = new List<string>();
            List<string> filialbezeichnung = new List<string>();
            List<string> pruefart = new List<string>();
            List<string> ort = new List<string>();
            List<string> vorlage = new List<string>();
            List<string> liste = new List<string>();
            List<string> datum = new List<string>();
            List<string> monat = new List<string>();
            List<string> tag = new List<string>();

            // Server ids with no matching Pk are dropped. The query is deferred: GetPkByIdServer
            // runs only when the foreach below enumerates the sorted sequence, and that happens
            // once.
            IEnumerable<Pk> pks = idServerPks.Select(idServer => GetPkByIdServer(idServer)).Where(pk => pk != null);

            List<DateTime> dateTimes = new List<DateTime>();

            // Records are ordered by SortFunc. This order decides which values come first in each
            // joined list, because every list keeps first-seen order.
            if (sortZuerstNeuestePrueflistennummer)
                pks = pks.OrderByDescending(r => SortFunc(r));
            else
                pks = pks.OrderBy(r => SortFunc(r));


            foreach (Pk pk in pks)
            {
                bool existsInList;

                #region Nummer/NummerAlpha
                if (Core.Utils.Settings.AppSettings.ServerVersion < new Version("5.8.0.0"))
                    existsInList = filiale.Contains(pk.Fi.Nummer.ToString());
                else
                    existsInList = filiale.Contains(pk.Fi.NummerAlpha.ToString());

                // existsInList is computed once per record and also guards filialbezeichnung and
                // ort. A branch's name and place are therefore added only with its first record:
                // two records of the same branch add one number, one name and one place.
                if (!existsInList)
                {
                    if (Core.Utils.Settings.AppSettings.ServerVersion < new Version("5.8.0.0"))
                        filiale.Add(pk.Fi.Nummer.ToString());
                    else
                        filiale.Add(pk.Fi.NummerAlpha.ToString());
                }
                #endregion

                #region Filialbezeichnung
                if (!existsInList)
                {
                    filialbezeichnung.Add(pk.Fi.Bezeichnung);
                }
                #endregion

                #region Prüfart
                // pruefart keeps each distinct PT name once, compared by its text and regardless
                // of branch, so two branches sharing a name list it once.
                string typeName = GetPTBezById(pk.IDPt).Bezeichnung;
                if (!pruefart.Contains(typeName))
                {
                    pruefart.Add(typeName);
                }
                #endregion

                #region Ort
                if (!existsInList)
                {
                    ort.Add(pk.Fi.Ort);
                }
                #endregion

                #region Vorlage
                // vorlage keeps each distinct VL name once, compared by text, in first-seen order.
                string vlBez = GetVlBezById(pk.IDVl).Bezeichnung;
                if (!vorlage.Contains(vlBez))
                {
                    vorlage.Add(vlBez);
                }
                #endregion

                #region Prüfliste
                // liste keeps each distinct CKBezeichnung once, in first-seen order.
                if (!liste.Contains(pk.CKBezeichnung))
                {
                    liste.Add(pk.CKBezeichnung);
                }
                #endregion

                // DateTime equality compares the full value including time of day. Two records on
                // the same day at different times therefore count as two dates.
                if (!dateTimes.Contains(pk.Pruefdatum))
                    dateTimes.Add(pk.Pruefdatum);
            }

            foreach (DateTime _dateTime in dateTimes)
            {
                // The output depends on how many distinct dates exist. With several, each becomes
                // a dd.MM.yyyy entry in datum, while monat and tag stay empty. With exactly one,
                // datum gets only the year, monat the month and tag the day, so a pattern can
                // place them separately. With no records, all three stay empty.
                if (dateTimes.Count > 1)
                    datum.Add(_dateTime.ToString("dd.MM.yyyy"));
                else
                {
                    datum.Add(_dateTime.ToString("yyyy"));
                    monat.Add(_dateTime.ToString("MM"));
                    tag.Add(_dateTime.ToString("dd"));
                }
            }

            // Branch numbers and dates are joined as they are. The text lists drop null or empty
            // entries before joining with ", ", so names "A", "" and "C" join to "A, C".
            List<string> value = new List<string>() {
                    string.Join(", ", filiale),
                    string.Join(", ", filialbezeichnung.Where(r => !string.IsNullOrEmpty(r))),
                    string.Join(", ", pruefart.Where(r => !string.IsNullOrEmpty(r))),
                    string.Join(", ", ort.Where(r => !string.IsNullOrEmpty(r))),
                    string.Join(", ", vorlagenDateinamen.Where(r => !string.IsNullOrEmpty(r))),
                    string.Join(", ", vorlage.Where(r => !string.IsNullOrEmpty(r))),
                    string.Join(", ", liste.Where(r => !string.IsNullOrEmpty(r))),
                    string.Join(", ", datum),
                    string.Join(", ", monat),
                    string.Join(", ", tag)};

            // Replace here is an extension method that takes the placeholder list and the value
            // list, both ten entries long.
            _return = _return.Replace(replacement, value);

            // The suffix is appended after the placeholders are filled. With
            // deckblattUndPruefberichtZusammenfassen set, a filled pattern "X" becomes "X_.PDF";
            // otherwise it becomes "X.PDF".
            _return += (deckblattUndPruefberichtZusammenfassen ? "_.PDF" : ".PDF");

            return _return;
        }

        /// <summary>
        /// The sort key of a Pk is the lowest ID among its Pl entries, or 0 when Pl is empty; for
        /// Pl IDs 7, 3 and 9 the key is 3. Records without Pl entries therefore come first in
        /// ascending order and last in descending order. LINQ sorting is stable, so equal keys keep
        /// the order of idServerPks.
        /// </summary>
        private static int SortFunc(Pk r) => r.Pl.Select(p => p.ID).OrderBy(r2 => r2).FirstOrDefault();

        /// <summary>
        /// Holt die gewünschten Optionenliste-Einstellungsprofile aus der Datenbank.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<OptionenWebPos> GetOptionenWebPosByOptionenWebId(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<OptionenWebPos> _return = null;
                try
                {
                    // Returns every option row of the given profile, possibly an empty list,
                    // whatever that profile's Status is.
                    _return = tortenixDB?.Query<OptionenWebPos>("SELECT * FROM OptionenWebPos WHERE IDOptionenWeb=?", id);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt die gewünschten Optionenliste-Einstellungen aus der Datenbank.
        /// </summary>
        /// <param name="optionenWebPosDescription"></param>
        /// <param name="optionenWebState"></param>
        /// <returns></returns>
        public OptionenWebPos GetOptionenWebPos(string optionenWebPosDescription, int optionenWebState = 3)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                OptionenWebPos _return = null;
                try
                {
                    // Only one profile with the requested Status is used, 3 by default. With no
                    // ORDER BY, which profile wins is not fixed if several share that Status.
                    OptionenWeb optionenWeb = FirstOrDefault(tortenixDB?.Query<OptionenWeb>("SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=? LIMIT 1", optionenWebState));

                    // With no such profile the method returns null without recording an error, the
                    // same as when the option row is missing.
                    if (optionenWeb != null)
                    {
                        // SQLite's LIKE ignores ASCII case and treats % and _ in the description
                        // as wildcards. So "filialnummeralphanumerisch" matches the same row as
                        // the mixed-case name.
                        _return = FirstOrDefault(tortenixDB?.Query<OptionenWebPos>("SELECT * FROM OptionenWebPos WHERE IDOptionenWeb=? AND Bezeichnung like ? LIMIT 1", optionenWeb.id, optionenWebPosDescription));
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt die gewünschten Optionenliste-Einstellungen aus der Datenbank.
        /// </summary>
        /// <param name="idOptionenWeb"></param>
        /// <param name="optionenWebPosBezeichnung"></param>
        /// <returns></returns>
        public OptionenWebPos GetOptionenWebPosByIdOptionenWebAndBez(int idOptionenWeb, string optionenWebPosBezeichnung)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                OptionenWebPos _return = null;
                try
                {
                    // Same lookup as the second step of GetOptionenWebPos, but the profile id is
                    // given directly, so no Status is involved.
                    _return = FirstOrDefault(tortenixDB?.Query<OptionenWebPos>("SELECT * FROM OptionenWebPos WHERE IDOptionenWeb=? AND Bezeichnung like ? LIMIT 1", idOptionenWeb, optionenWebPosBezeichnung));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Schreibt die gewünschten Optionenliste-Einstellungen in die Datenbank.
        /// </summary>
        /// <param name="optionenWebPosDescription"></param>
        /// <param name="optionenWebPosValue"></param>
        /// <param name="optionenWebState"></param>
        public void SetOptionenWebPos(string optionenWebPosDescription, object optionenWebPosValue, int optionenWebState = 3)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    // The profile is chosen the same way as in GetOptionenWebPos. If none has this
                    // Status, nothing is written and nothing is reported.
                    OptionenWeb optionenWeb = FirstOrDefault(tortenixDB?.Query<OptionenWeb>("SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=? LIMIT 1", optionenWebState));

                    if (optionenWeb != null)
                    {
                        string type = "";
                        // The runtime type of the value picks the target column. For example, a
                        // bool goes into WertInt, a float into WertDecimal, and a char into
                        // WertText.
                        Type objectType = optionenWebPosValue.GetType();

                        #region Objekttype ermitteln
                        if (objectType == typeof(int) || objectType == typeof(bool) || objectType == typeof(short) || objectType == typeof(byte))
                        {
                            type = "WertInt";
                        }
                        else if (objectType == typeof(double) || objectType == typeof(decimal) || objectType == typeof(float))
                        {
                            type = "WertDecimal";
                        }
                        else if (objectType == typeof(string) || objectType == typeof(char))
                        {
                            type = "WertText";
                        }
                        else if (objectType == typeof(DateTime))
                        {
                            type = "WertDatum";
                        }
                        #endregion

                        // Any other runtime type, such as long or a custom object, leaves type
                        // empty, so the method ends without writing and without an error.
                        if (type != "")
                        {
                            // The column name is concatenated into the SQL, but it can only be one
                            // of the four fixed names above; the value and keys are bound
                            // parameters. With no LIMIT, every row of the profile whose
                            // Bezeichnung matches the LIKE pattern is updated. If none matches, no
                            // row is inserted.
                            tortenixDB?.Execute("UPDATE OptionenWebPos SET " + type + "=? WHERE IDOptionenWeb=?" +
                                "AND Bezeichnung like ?", optionenWebPosValue, optionenWeb.id, optionenWebPosDescription);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This method returns nothing, so the recorded error is the only sign of a
                    // failed write.
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                }
            }
        }

        /// <summary>
        /// Holt die gewünschten Optionenliste-Einstellungsprofile aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<OptionenWeb> GetProfiles()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<OptionenWeb> _return = null;
                try
                {
                    // Returns the profiles with Status 2. GetOptionProfiles below returns those
                    // with Status 1, and the single-option methods default to Status 3.
                    _return = tortenixDB?.Query<OptionenWeb>("SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=2");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt die gewünschten Optionenliste-Einstellungsprofile aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<OptionenWeb> GetOptionProfiles()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<OptionenWeb> _return = null;
                try
                {
                    // The sqlite-net Query call returns an empty list, not null, when no profile
                    // has Status 1.
                    _return = tortenixDB?.Query<OptionenWeb>("SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=1");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Ermittelt die Bezeichnung der Kostenstelle (Kst) anhand der Kostenstellenzuordnung-ID.
        /// </summary>
        /// <param name="idAb"></param>
        /// <returns></returns>
        public Ab_Bez GetAbBez(int idAb)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                Ab_Bez _return = null;
                try
                {
                    // Only Bezeichnung is selected, so the other properties of the returned Ab_Bez
                    // keep their defaults.
                    _return = FirstOrDefault(tortenixDB?.Query<Ab_Bez>("SELECT Bezeichnung FROM Ab_Bez WHERE IDAb=? AND IDSK=? LIMIT 1", idAb, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }

        /// <summary>
        /// Holt alle Kostenstellenzuordnung aus der Datenbank.
        /// </summary>
        /// <returns></returns>
        public List<Ab> GetAllAb()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<Ab> _return = null;
                object[] o = new object[] { };
                try
                {
                    // The empty argument array binds nothing, because the query has no
                    // placeholders.
                    _return = tortenixDB?.Query<Ab>("SELECT ID,Nummer FROM Ab order by Nummer asc", o);
                    // As in GetAllVl, each Ab gets its names from a separate query filtered to the
                    // content language: one query per row, all while holding the lock.
                    if (_return != null)
                        for (int i = 0;i < _return.Count;i++)
                            _return[i].Ab_Bez = tortenixDB?.Query<Ab_Bez>("SELECT Bezeichnung FROM Ab_Bez WHERE IDAb=? AND IDSK=?", _return[i].ID, sessionService.IDContentLanguage);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseQueryFailed, ex);
                    TaskResultHandling(false, true, false, null);
                    return null;
                }
                return _return;
            }
        }
    }
}
