/*
 * Reads the local tortenixDB connection and turns its rows into objects: Rv, OptionenWeb and
 * OptionenWebPos options, Ab texts, UI captions, PKAnhang counts and Pk rows with their related
 * records. Most methods follow one pattern: take the shared locker lock, reopen the connection
 * when tortenixDB is null, run the query, and on an exception record it in taskResult, call
 * TaskResultHandling and return null (GetNumOfPkAnhang returns -1). Localized texts (Ab_Bez,
 * BL_Bez, UICaption) are filtered by sessionService.IDContentLanguage. GetPruefberichtDateiname
 * builds on the rest: it reads a file name template option, loads Pk rows through GetPkByIdServer
 * and fills the template's placeholders with values collected from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Extensions;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using Xamarin.Essentials;
using Environment = System.Environment;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        //################################################
        #region Load all Rv-Data from db

        public List<Rv> GetAllRv()
        {
            // The lock serializes use of the shared connection and of taskResult. A C# lock can be
            // taken again by the thread that holds it, so a locked method here can call another
            // method that locks the same object.
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Rv> res = null;
                try
                    {
                        //Select all Rv
                        res = tortenixDB?.Query<Rv>("SELECT ID,Bezeichnung,Nummer FROM Rv order by Bezeichnung asc");
                    }
                catch (Exception e)
                {
                    // Errors are recorded in taskResult and handled here, and the caller gets null
                    // instead of an exception. A null result can also mean that the reopen failed
                    // and tortenixDB is still null.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        public Rv GetRVbyID(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Rv res = null;
                try
                    {
                        // The id is bound to the ? parameter and LIMIT 1 returns at most one row.
                        // FirstOrDefault reduces the list to that row or to nothing when the id is
                        // unknown.
                        res = FirstOrDefault(tortenixDB?.Query<Rv>("SELECT ID,Bezeichnung,Nummer FROM Rv WHERE ID = ? LIMIT 1", id));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        #endregion

        /// <summary>
        /// This method takes no lock of its own. Each GetPkByIdServer call and each name lookup
        /// locks separately, so the rows it reads are not taken from one consistent snapshot.
        /// </summary>
        public string GetPruefberichtDateiname(List<int> idServerPks, bool sortZuerstNeuestePrueflistennummer,
            bool deckblattUndPruefberichtZusammenfassen, List<string> vorlagenDateinamen = null)
        {
            // The template is WertText of the option "PruefberichtDateiNameBericht" in the
            // OptionenWeb row with status 3, which is GetOptionenWebPos's default. If the option
            // or its text is absent, the template is empty and the result is just ".PDF" or
            // "_.PDF".
            var filename = GetOptionenWebPos("PruefberichtDateiNameBericht")?.WertText ?? string.Empty;

            List<string> dateinamePlaceholder = new List<string> { "/1", "/2", "/3", "/4", "/5", "/6", "/7", "/8", "/9", "/01" };

            // A null list becomes empty so that /5 is replaced with an empty string.
            if (vorlagenDateinamen == null) vorlagenDateinamen = new List<string>();
            var vorlagenDateinamenList = new List<string>(vorlagenDateinamen);
            var fisList = new List<string>();
            var fisBezeichnungList = new List<string>();
            var ptsList = new List<string>();
            var pfortList = new List<string>();
            var vlsList = new List<string>();
            var ckBezeichnungList = new List<string>();
            var pruefdatumList = new List<string>();
            var pruefDay = new List<string>();
            var pruefMonth = new List<string>();
            // Both queries are deferred. GetPkByIdServer runs only when the sorted sequence is
            // enumerated in the foreach below. Server ids with no local Pk, or whose load failed
            // and returned null, are dropped.
            var pks = from id in idServerPks select GetPkByIdServer(id);
            var pksNotNull = from pk in pks where pk != null select pk;
            var referenceDateTimeList = new List<DateTime>();

            // The sort key is SortFunc, the smallest Pl ID of each Pk. For example, with Pk A
            // having Pl IDs 7 and 3 and Pk B having 5, the keys are 3 and 5. Ascending order gives
            // A, B, and descending order gives B, A. This order decides the order of names inside
            // each joined placeholder value.
            pksNotNull = sortZuerstNeuestePrueflistennummer ? pksNotNull.OrderByDescending(SortFunc) : pksNotNull.OrderBy(SortFunc);

            foreach (var pk in pksNotNull)
            {
                bool fiVorhanden;
                if (AppSettings.ServerVersion < new Version("5.8.0.0"))
                    fiVorhanden = fisList.Contains(pk.Fi.Nummer.ToString());
                else
                    fiVorhanden = fisList.Contains(pk.Fi.NummerAlpha.ToString());

                if (!fiVorhanden)
                {
                    if (AppSettings.ServerVersion < new Version("5.8.0.0"))
                        fisList.Add(pk.Fi.Nummer.ToString());
                    else
                        fisList.Add(pk.Fi.NummerAlpha.ToString());
                }

                if (!fiVorhanden)
                    fisBezeichnungList.Add(pk.Fi.Bezeichnung);

                var ptsBezeichnung = GetPTBezById(pk.IDPt).Bezeichnung;
                if (!ptsList.Contains(ptsBezeichnung))
                    ptsList.Add(ptsBezeichnung);

                if (!fiVorhanden)
                    pfortList.Add(pk.Fi.Ort);

                var vlsBezeichnung = GetVlBezById(pk.IDVl).Bezeichnung;
                if (!vlsList.Contains(vlsBezeichnung))
                    vlsList.Add(vlsBezeichnung);

                if (!ckBezeichnungList.Contains(pk.CKBezeichnung))
                    ckBezeichnungList.Add(pk.CKBezeichnung);

                // Dates are compared as full DateTime values, so two Pk on the same day at
                // different times count as two dates.
                if (!referenceDateTimeList.Contains(pk.Pruefdatum))
                    referenceDateTimeList.Add(pk.Pruefdatum);
            }

            // The layout depends on how many distinct dates there are. With one date, /8 gets the
            // year, /9 the month and /01 the day. With two or more, /8 gets every date as
            // dd.MM.yyyy joined by ", ", and /9 and /01 become empty. With no Pk at all, all three
            // are empty.
            foreach (var dateTime in referenceDateTimeList)
            {
                if (referenceDateTimeList.Count > 1)
                    pruefdatumList.Add(dateTime.ToString("dd.MM.yyyy"));
                else
                {
                    pruefdatumList.Add(dateTime.ToString("yyyy"));
                    pruefMonth.Add(dateTime.ToString("MM"));
                    pruefDay.Add(dateTime.ToString("dd"));
                }
            }

            // Every value is joined with ", ". Empty or null entries are skipped for the name
            // lists, but not for the Fi numbers or the date parts.
            List<string> replaceWith = new List<string>()
                { string.Join(", ", fisList), string.Join(", ", fisBezeichnungList.Where(r => !string.IsNullOrEmpty(r))), string.Join(", ", ptsList.Where(r => !string.IsNullOrEmpty(r))), string.Join(", ", pfortList.Where(r => !string.IsNullOrEmpty(r))), string.Join(", ", vorlagenDateinamenList.Where(r => !string.IsNullOrEmpty(r))), string.Join(", ", vlsList.Where(r => !string.IsNullOrEmpty(r))), string.Join(", ", ckBezeichnungList.Where(r => !string.IsNullOrEmpty(r))), string.Join(", ", pruefdatumList), string.Join(", ", pruefMonth), string.Join(", ", pruefDay) };

            filename = filename.Replace(dateinamePlaceholder, replaceWith);

            // For example, the template "Bericht_/1" with Fi numbers 12 and 15 becomes
            // "Bericht_12, 15.PDF", or "Bericht_12, 15_.PDF" when the cover page and the report
            // are combined.
            filename += (deckblattUndPruefberichtZusammenfassen) ? "_.PDF" : ".PDF";

            return filename;
        }

        /// <summary>
        /// A Pk with an empty Pl list gets key 0 from FirstOrDefault, so in ascending order it
        /// comes before any Pk that has Pl rows.
        /// </summary>
        private static int SortFunc(Pk r)
        {
            return r.Pl.Select(p => p.ID).OrderBy(r2 => r2).FirstOrDefault();
        }

        #region WebOptions

        public List<OptionenWebPos> GetOptionenWebPosByOptionenWebId(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<OptionenWebPos> res = null;
                try
                    {
                        // The int id is appended to the SQL text instead of being bound as a
                        // parameter. Every position of that OptionenWeb row is returned, not just
                        // one.
                        res = tortenixDB?.Query<OptionenWebPos>("SELECT * FROM OptionenWebPos WHERE IDOptionenWeb=" + id);
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        public OptionenWebPos GetOptionenWebPos(string optionenWebPosDescription, int optionenWebState = 3)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                OptionenWebPos res = null;
                try
                    {
                        // There are two steps. First the first OptionenWeb row with the requested
                        // Status is found; without ORDER BY, the row chosen among several with the
                        // same status is whichever the database returns first. Then its position
                        // is looked up by Bezeichnung.
                        var optWeb =
                            FirstOrDefault(tortenixDB?.Query<OptionenWeb>(
                                "SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=? LIMIT 1",
                                optionenWebState));
                        // When no OptionenWeb row has that status, the result is null and no error
                        // is recorded.
                        if (optWeb != null)
                        {
                            // LIKE is used for the name, so % or _ inside the description act as
                            // wildcards.
                            res = FirstOrDefault(tortenixDB?.Query<OptionenWebPos>(
                                "SELECT * FROM OptionenWebPos WHERE IDOptionenWeb=? AND Bezeichnung like ? LIMIT 1",
                                optWeb.id, optionenWebPosDescription));
                        }
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        /// <summary>
        /// This is the second step of GetOptionenWebPos, with the caller supplying the OptionenWeb
        /// id directly.
        /// </summary>
        public OptionenWebPos GetOptionenWebPosByIdOptionenWebAndBez(int idOptionenWeb,
            string optionenWebPosBezeichnung)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                OptionenWebPos res = null;
                try
                    {
                        res = FirstOrDefault(tortenixDB?.Query<OptionenWebPos>(
                            "SELECT * FROM OptionenWebPos WHERE IDOptionenWeb=? AND Bezeichnung like ? LIMIT 1",
                            idOptionenWeb,
                            optionenWebPosBezeichnung));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        public void SetOptionenWebPos(string optionenWebPosDescription, object optionenWebPosValue,
            int optionenWebState = 3)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                    {
                        var optWeb =
                            FirstOrDefault(tortenixDB?.Query<OptionenWeb>(
                                "SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=? LIMIT 1",
                                optionenWebState));
                        if (optWeb != null)
                        {
                            string valueName = "";
                            // The runtime type of the value selects the column. int, bool, short
                            // and byte go to WertInt. double, decimal and float go to WertDecimal.
                            // string and char go to WertText, and DateTime goes to WertDatum. A
                            // null value makes GetType throw, which the catch below records.
                            Type t = optionenWebPosValue.GetType();

                            if (t == typeof(Int32) || t == typeof(Boolean) || t == typeof(Int16) || t == typeof(Byte))
                            {
                                valueName = "WertInt";
                            }
                            else if (t == typeof(Double) || t == typeof(Decimal) || t == typeof(Single))
                            {
                                valueName = "WertDecimal";
                            }
                            else if (t == typeof(String) || t == typeof(Char))
                            {
                                valueName = "WertText";
                            }
                            else if (t == typeof(DateTime))
                            {
                                valueName = "WertDatum";
                            }

                            // Any other type, for example long, leaves valueName empty and nothing
                            // is written, without an error. The column name comes only from the
                            // fixed literals above.
                            if (valueName != "")
                            {
                                // The UPDATE changes every position whose Bezeichnung matches the
                                // pattern. When none matches, no row is inserted. The method
                                // returns nothing, so failures are visible only through
                                // taskResult.
                                tortenixDB?.Execute("UPDATE OptionenWebPos SET " + valueName + "=? WHERE IDOptionenWeb=?" +
                                                 "AND Bezeichnung like ?",
                                    optionenWebPosValue, optWeb.id, optionenWebPosDescription);
                            }
                        }
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                }
            }
        }

        /// <summary>
        /// Liefert alle Weboptions Profile
        /// </summary>
        /// <returns>Liste mit OptionenWeb</returns>
        public List<OptionenWeb> GetProfiles()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<OptionenWeb> res = null;
                try
                    {
                        res = tortenixDB?.Query<OptionenWeb>(
                            "SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=2");
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        /// <summary>
        /// Liefert alle Weboptions Optionen
        /// </summary>
        /// <returns>Liste mit OptionenWeb</returns>
        public List<OptionenWeb> GetOptionProfiles()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<OptionenWeb> res = null;
                try
                    {
                        res = tortenixDB?.Query<OptionenWeb>(
                            "SELECT id,Bezeichnung,Status FROM OptionenWeb WHERE Status=1");
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        #endregion

        #region Ab

        public Ab_Bez GetAbBez(int idAb)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Ab_Bez res = null;
                try
                    {
                        // Only the Bezeichnung column is selected, so the other fields of the
                        // returned Ab_Bez keep their default values.
                        res = FirstOrDefault(tortenixDB?.Query<Ab_Bez>(
                            "SELECT Bezeichnung FROM Ab_Bez WHERE IDAb=? AND IDSK=? LIMIT 1",
                            idAb, sessionService.IDContentLanguage));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        public List<Ab> GetAllAb()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Ab> res = null;
                object[] args = { };
                try
                    {
                        //Select all Ab
                        res = tortenixDB?.Query<Ab>("SELECT ID,Nummer FROM Ab order by Nummer asc", args);
                        // One extra query runs per Ab row, with the ids appended to the SQL text.
                        // An Ab that has no text in the current content language gets an empty
                        // Ab_Bez list.
                        if (res != null)
                            for (var index = 0; index < res.Count; index++)
                                res[index].Ab_Bez = tortenixDB?.Query<Ab_Bez>(
                                    "SELECT Bezeichnung FROM Ab_Bez WHERE IDAb=" + res[index].ID + " AND IDSK=" +
                                    sessionService.IDContentLanguage, args);
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return res;
            }
        }

        #endregion

        #region Captions

        /// <summary>
        /// This method has no try block, so database exceptions reach the caller. ObjName is
        /// matched as a prefix, and FormNr is fixed to 175.
        /// </summary>
        public UIElement GetUIElementByObjName(string objName, int idSK)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                var res = FirstOrDefault(tortenixDB?.Query<UIElement>(
                    "SELECT id,FormNr,ObjName FROM UIElement WHERE ObjName LIKE ? and FormNr=?", objName + "%", 175));
                if (res != null)
                {
                    var uiCaption =
                        tortenixDB?.Query<UICaption>(
                            "SELECT id, IDUIElement, IDSK, Bezeichnung FROM UICaption WHERE IDUIElement=? AND IDSK=?",
                            res.id, idSK);
                    // The element is returned only if it has at least one caption in idSK.
                    // Otherwise the result is null, the same as when no element matches.
                    if (CheckIfNullOrEmpty(uiCaption))
                        res = null;
                    else
                        res.UICaption = uiCaption;
                }

                return res;
            }
        }

        public UIElement GetUIElementById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                // This has no try block. Only captions in the current content language are loaded.
                var res = FirstOrDefault(tortenixDB?.Query<UIElement>("SELECT id,FormNr,ObjName FROM UIElement WHERE id=?",
                    id));
                if (res != null)
                {
                    var uiCaption = tortenixDB?.Query<UICaption>(
                        "SELECT id, IDUIElement, IDSK, Bezeichnung FROM UICaption WHERE IDUIElement=? AND IDSK=?", res.id,
                        sessionService.IDContentLanguage);
                    // As in GetUIElementByObjName, an element without a caption in the current
                    // language is returned as null.
                    if (CheckIfNullOrEmpty(uiCaption))
                        res = null;
                    else
                        res.UICaption = uiCaption;
                }

                return res;
            }
        }

        /// <summary>
        /// Every element of the form ends up with a UICaption list of exactly one entry, either
        /// from the database or built from defaultValues. Unlike most methods here,
        /// TaskResultHandling runs once at the end on both the success path and the error path.
        /// </summary>
        public List<UIElement> GetUIElements(int formNr, Dictionary<string, string> defaultValues)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<UIElement> res = null;
                try
                    {
                        res = tortenixDB?.Query<UIElement>("SELECT * FROM UIElement WHERE FormNr=?", formNr);
                        if (!CheckIfNullOrEmpty(res))
                        {
                            foreach (var uiElement in res)
                            {
                                var querycap = FirstOrDefault(tortenixDB?.Query<UICaption>(
                                    "SELECT * FROM UICaption WHERE IDUIElement=? AND IDSK=? LIMIT 1", uiElement.id,
                                    sessionService.IDContentLanguage));
                                if (querycap == null)
                                {
                                    // When a caption is missing, the fallback text comes from
                                    // defaultValues, keyed by ObjName.
                                    querycap = new UICaption();
                                    try
                                    {
                                        // The indexer throws before IDUIElement is assigned. A
                                        // missing key therefore leaves a caption with default
                                        // fields, records an error naming the ObjName, and
                                        // continues with the next element.
                                        querycap.Bezeichnung = defaultValues[uiElement.ObjName];
                                        querycap.IDUIElement = uiElement.id;
                                    }
                                    catch (KeyNotFoundException keyEx)
                                    {
                                        taskResult.SetError(ErrorCode.OTHER_ERROR, keyEx,
                                            "Key nicht in Caption Standardwerten nicht gefunden: " + uiElement.ObjName);
                                    }
                                }

                                uiElement.UICaption = new List<UICaption> { querycap };
                            }
                        }
                    }
                catch (Exception e)
                {
                    // Any other exception, including a null defaultValues when a fallback is
                    // needed, discards the whole list.
                    res = null;
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e, "DBManager GetUIElements");
                }

                TaskResultHandling();
                return res;
            }
        }

        #endregion

        #region Photo

        public int GetNumOfPkAnhang(int idPK)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                var num = 0;
                try
                    {
                        // Only the ID column is loaded, because only the row count is used.
                        var pkAnhang = tortenixDB?.Query<PKAnhang>("SELECT ID FROM PKAnhang WHERE IDPK=?", idPK);
                        num = pkAnhang.Count;
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    // -1 signals an error, so callers can tell it apart from 0 attachments. If the
                    // connection is still null, reading Count throws and also ends here.
                    return -1;
                }

                return num;
            }
        }

        #endregion

        #region Load all Pk´s from db

        public List<Pk> GetAllPk()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pk> pkList = null;
                try
                    {
                        //SELECT ALL PK's
                        pkList = tortenixDB?.Query<Pk>("SELECT * FROM Pk");
                        // One Fi query runs per Pk. If the Pk query yields null, the foreach
                        // throws and the method records the error and returns null.
                        foreach (var pk in pkList)
                            //SELECT FI
                            pk.Fi = FirstOrDefault(tortenixDB?.Query<Fi>(
                                "SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ FROM Fi WHERE ID=? LIMIT 1",
                                pk.IDFi));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pkList;
            }
        }

        public List<Pk> GetAllPkForHistory(int idFi)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pk> pkList = null;
                try
                    {
                        // Only ID, IdServer, Pruefdatum and IDRv are read, so the other Pk fields
                        // keep their defaults. Each Pk then gets its Rv with only ID and
                        // Bezeichnung.
                        pkList = tortenixDB?.Query<Pk>(
                            "SELECT ID,IdServer, Pruefdatum,IDRv FROM Pk WHERE IDFi=?", idFi);
                        if (pkList != null)
                            foreach (var pk in pkList)
                                //SELECT RV
                                pk.Rv = FirstOrDefault(tortenixDB?.Query<Rv>(
                                    "SELECT ID, Bezeichnung FROM Rv WHERE ID=? LIMIT 1", pk.IDRv));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pkList;
            }
        }

        public Pk GetPkByIdServer(int idServer)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Pk pk = null;
                try
                    {
                        // The Pk row is loaded first because the later queries use its IDBk, IDFi
                        // and ID. If any later step throws, the whole result is discarded and null
                        // is returned.
                        pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE IdServer=? LIMIT 1",
                            idServer));

                        if (pk != null)
                        {
                            pk.Bk = FirstOrDefault(tortenixDB?.Query<Bk>("SELECT ID, Nummer FROM Bk WHERE ID=? LIMIT 1",
                                pk.IDBk));
                            if (pk.Bk != null)
                            {
                                // Bl rows are read without DynamischerRisikofaktor, unlike
                                // GetPkById. Their BL_Bez texts are limited to the current content
                                // language.
                                pk.Bk.Bl = tortenixDB?.Query<Bl>(
                                    "SELECT ID, Note1, IDBk, Bewertung FROM Bl WHERE IDBK=?", pk.IDBk);
                                if (pk.Bk.Bl != null)
                                    foreach (var bl in pk.Bk.Bl)
                                        bl.BL_Bez = tortenixDB?.Query<BL_Bez>(
                                            "SELECT Bezeichnung FROM BL_Bez WHERE IDBL=? AND IDSK=?", bl.ID,
                                            sessionService.IDContentLanguage);
                            }

                            // This Fi query also reads ZUSATZINFO4, which GetPkById and GetAllPk
                            // do not.
                            pk.Fi = FirstOrDefault(tortenixDB?.Query<Fi>(
                                "SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ, ZUSATZINFO4 FROM Fi WHERE ID=? LIMIT 1",
                                pk.IDFi));
                            // GetPlListByIdPk is called while locker is still held by this thread.
                            pk.Pl = GetPlListByIdPk(pk.ID);
                            pk.PKZusatzfelder =
                                tortenixDB?.Query<PKZusatzfelder>(
                                    "SELECT id, Inhalt, IDPk FROM PKZusatzfelder WHERE IDPK=?", pk.ID);
                        }
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        public Pk GetPkById(int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Pk pk = null;
                try
                {
                    // This builds the same object graph as GetPkByIdServer, but looks the Pk up by
                    // its local ID. It differs in which columns are read for Bl and Fi.
                    pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE ID=? LIMIT 1", idPk));

                    if (pk != null)
                    {
                        pk.Bk = FirstOrDefault(tortenixDB?.Query<Bk>("SELECT ID, Nummer FROM Bk WHERE ID=? LIMIT 1",
                            pk.IDBk));
                        if (pk.Bk != null)
                        {
                            pk.Bk.Bl = tortenixDB?.Query<Bl>("SELECT ID, Note1, IDBk, Bewertung, DynamischerRisikofaktor FROM Bl WHERE IDBK=?", pk.IDBk);
                            if (pk.Bk.Bl != null)
                                foreach (var bl in pk.Bk.Bl)
                                    bl.BL_Bez =
                                        tortenixDB?.Query<BL_Bez>("SELECT Bezeichnung FROM BL_Bez WHERE IDBL=? AND IDSK=?",
                                            bl.ID, sessionService.IDContentLanguage);
                        }

                        pk.Fi = FirstOrDefault(tortenixDB?.Query<Fi>(
                            "SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ FROM Fi WHERE ID=? LIMIT 1",
                            pk.IDFi));
                        pk.Pl = GetPlListByIdPk(idPk);
                        pk.PKZusatzfelder =
                            tortenixDB?.Query<PKZusatzfelder>("SELECT id, Inhalt, IDPk FROM PKZusatzfelder WHERE IDPK=?",
                                idPk);
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        public Pk GetPkByIdForDetails(int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Pk pk = null;
                try
                    {
                        // Only the Pk row itself is loaded. Bk, Fi, Pl and PKZusatzfelder stay
                        // unset.
                        pk = FirstOrDefault(tortenixDB?.Query<Pk>(
                            "SELECT * FROM Pk WHERE ID=? LIMIT 1",
                            idPk));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        public List<Pk> GetPkByIdFi(List<int> idFi)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pk> pk = null;
                var set = "";
                // The list [4, 9] becomes "4,9,", and the trailing comma is then removed. An empty
                // list leaves set empty, and the query is sent with an empty IN list. The list is
                // read before the try block, so an exception thrown here reaches the caller.
                foreach (var id in idFi) set = set + id + ",";
                if (set.Length > 0)
                    set = set.Remove(set.Length - 1, 1);
                try
                    {
                        pk = tortenixDB?.Query<Pk>("SELECT ID,idServer, AeDat FROM Pk WHERE IDFi IN(" + set + ")");
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        public List<Pk> GetPkByIdFi(string idFi)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pk> pk = null;
                // Parts are trimmed, and only those that int.TryParse accepts are kept. For
                // example, " 4, x,9" becomes "4,9", and a null string becomes an empty set.
                var set = string.Join(",", (idFi ?? "").Split(',').Select(s => s.Trim())
                    .Where(s => int.TryParse(s, out _)));
                try
                    {
                        pk = tortenixDB?.Query<Pk>("SELECT ID,idServer, AeDat FROM Pk WHERE IDFi IN(" + set + ")");
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        #endregion

        #region BL_Bez

        public Pk GetIsHtmlKommentarKlartext(int idpk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Pk pk;
                try
                    {
                        // Only isHtml_HtmlKommentar is selected, so the returned Pk carries just
                        // that value and defaults for every other field. It is null when no row
                        // has that ID.
                        pk = FirstOrDefault(
                            tortenixDB?.Query<Pk>("SELECT isHtml_HtmlKommentar FROM PK WHERE ID=? LIMIT 1",
                                idpk));
                    }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        #endregion
    }
}
