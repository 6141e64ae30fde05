/*
 * Reads UI labels, inspection records (Pk) with their linked rows, and Ck rows from the local
 * SQLite database, filling navigation properties with follow-up queries. Every method takes the
 * shared locker for its whole run, so the queries and the shared taskResult state are never used
 * by two threads at once. Each method reopens the connection first when tortenixDB is null. Read
 * errors are recorded in taskResult. Most methods then call TaskResultHandling and return null, or
 * -1 for counts, so callers see a failed read as a null or negative result rather than an
 * exception.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Utils.Enums;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services;
using Tortenix.Core.ApplicationObjects;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        #region SELECTS
        /// <summary>
        /// Matches by name prefix, so "btnSave" also matches "btnSave2", and only within FormNr
        /// 175. An element is returned only when it has at least one caption for the language idSK;
        /// otherwise the result is null, just as when no element matches.
        /// </summary>
        public UIElement GetUIElementByObjName(string objName, int idSK)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                // The "%" is appended here, so any wildcard characters inside objName itself also
                // act as LIKE patterns.
                UIElement uiElement = FirstOrDefault(tortenixDB?.Query<UIElement>("SELECT id,FormNr,ObjName FROM UIElement WHERE ObjName LIKE ? and FormNr=?", objName + "%", 175));

                if (uiElement != null)
                {
                    List<UICaption> uiCaption = tortenixDB?.Query<UICaption>("SELECT id, IDUIElement, IDSK, Bezeichnung FROM UICaption WHERE IDUIElement=? AND IDSK=?", uiElement.id, idSK);

                    // An element without captions in the requested language is dropped rather than
                    // returned bare, so callers can rely on UICaption being filled whenever the
                    // result is not null.
                    if (CheckIfNullOrEmpty(uiCaption))
                    {
                        uiElement = null;
                    }
                    else
                    {
                        uiElement.UICaption = uiCaption;
                    }
                }

                return uiElement;
            }
        }

        /// <summary>
        /// Same lookup and caption rule as GetUIElementByObjName, but by primary key and with the
        /// language taken from the session instead of a parameter.
        /// </summary>
        public UIElement GetUIElementById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                UIElement uiElement = FirstOrDefault(tortenixDB?.Query<UIElement>("SELECT id,FormNr,ObjName FROM UIElement WHERE id=?", id));

                if (uiElement != null)
                {
                    // Only captions in the session's content language are returned.
                    List<UICaption> uiCaption = tortenixDB?.Query<UICaption>("SELECT id, IDUIElement, IDSK, Bezeichnung FROM UICaption WHERE IDUIElement=? AND IDSK=?", uiElement.id, sessionService.IDContentLanguage);

                    if (CheckIfNullOrEmpty(uiCaption))
                    {
                        uiElement = null;
                    }
                    else
                    {
                        uiElement.UICaption = uiCaption;
                    }
                }

                return uiElement;
            }
        }

        /// <summary>
        /// Loads all elements of a form and attaches exactly one caption to each. The caption is
        /// either the stored one for the session language or a fallback built from defaultValues
        /// keyed by ObjName. Unlike the single-element lookups, elements without a stored caption
        /// are kept.
        /// </summary>
        public List<UIElement> GetUIElements(int formNr, Dictionary<string, string> defaultValues)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<UIElement> uiElement = null;

                try
                {
                    uiElement = tortenixDB?.Query<UIElement>("SELECT * FROM UIElement WHERE FormNr=?", formNr);

                    if (!CheckIfNullOrEmpty(uiElement))
                    {
                        foreach (UIElement element in uiElement)
                        {
                            // LIMIT 1 means that if several captions exist for one element and
                            // language, only whichever row SQLite returns first is used.
                            UICaption uiCaption = FirstOrDefault(tortenixDB?.Query<UICaption>("SELECT * FROM UICaption WHERE IDUIElement=? AND IDSK=? LIMIT 1", element.id, sessionService.IDContentLanguage));

                            if (uiCaption == null)
                            {
                                uiCaption = new UICaption();

                                try
                                {
                                    // Bezeichnung is assigned before IDUIElement, so when the key
                                    // is missing the exception skips both. The element still gets
                                    // an empty UICaption whose IDUIElement keeps its default
                                    // value.
                                    uiCaption.Bezeichnung = defaultValues[element.ObjName];
                                    uiCaption.IDUIElement = element.id;
                                }
                                catch (KeyNotFoundException e)
                                {
                                    // Only the error is recorded here; the loop continues, so one
                                    // missing default does not stop the other elements from being
                                    // captioned.
                                    taskResult.SetError(ErrorCode.DatabaseReadError, e, $"Key nicht in Caption Standardwerten nicht gefunden: {element.ObjName}");
                                }
                            }

                            element.UICaption = new List<UICaption>() { uiCaption };
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other failure discards the partly filled list, so the caller gets null
                    // rather than elements with only some captions attached.
                    uiElement = null;
                    taskResult.SetError(ErrorCode.DatabaseReadError, e, "DBManager GetUIElements");
                }
                // Unlike the other readers, handling runs on the success path too, so whatever
                // taskResult holds at this point, including a recorded missing default key, is
                // processed before returning.
                TaskResultHandling();
                return uiElement;
            }
        }

        /// <summary>
        /// Returns the number of attachment rows for one Pk, or -1 on a read error, so 0 always
        /// means a successful read with no attachments.
        /// </summary>
        public int GetNumOfPkAnhang(int idPK)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                int NumOfRows = 0;

                try
                {
                    // Only ID is selected because only the count of rows is used.
                    List<PKAnhang> Rows = tortenixDB?.Query<PKAnhang> ("SELECT ID FROM PKAnhang WHERE IDPK=?", idPK);

                    NumOfRows = Rows.Count;
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, ex);
                    TaskResultHandling();
                    return -1;
                }

                return NumOfRows;
            }
        }

        /// <summary>
        /// Loads every Pk row and then runs one Fi query per row. For n records this costs n+1
        /// queries, all while holding the lock.
        /// </summary>
        public List<Pk> GetAllPk()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<Pk> pk = null;

                try
                {
                    pk = tortenixDB?.Query<Pk>("SELECT * FROM Pk");

                    foreach (Pk item in pk)
                    {
                        item.Fi = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ FROM Fi WHERE ID=? LIMIT 1", item.IDFi));
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Returns the Pk rows of one Fi with only ID, IdServer, Pruefdatum and IDRv filled, plus
        /// the matching Rv name for each row. Other Pk columns keep their defaults.
        /// </summary>
        public List<Pk> GetAllPkForHistory(int idFi)
        {
            lock (locker)
            {

                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<Pk> pk = null;
                try
                {
                    pk = tortenixDB?.Query<Pk>("SELECT ID,IdServer, Pruefdatum,IDRv FROM Pk WHERE IDFi=?", idFi);

                    if (pk != null)
                        foreach (Pk item in pk)
                        {
                            item.Rv = FirstOrDefault(tortenixDB?.Query<Rv>("SELECT ID, Bezeichnung FROM Rv WHERE ID=? LIMIT 1", item.IDRv));
                        }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Looks up a Pk by its server-side id and fills Bk with its Bl rows and their
        /// language-specific BL_Bez names, plus Fi, Pl and PKZusatzfelder. Those child rows are
        /// then fetched with the local pk.ID, not with idServer.
        /// </summary>
        public Pk GetPkByIdServer(int idServer)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Pk pk = null;

                try
                {
                    pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE IdServer=? LIMIT 1", idServer));

                    if (pk != null)
                    {

                        // Bk is read with only ID and Nummer. The Bl list is loaded only when the
                        // Bk row exists, so a Pk with a dangling IDBk comes back with Bk null.
                        pk.Bk = FirstOrDefault(tortenixDB?.Query<Bk>("SELECT ID, Nummer FROM Bk WHERE ID=? LIMIT 1", pk.IDBk));

                        if (pk.Bk != null)
                        {
                            pk.Bk.Bl = tortenixDB?.Query<Bl>("SELECT ID, Note1, IDBk, Bewertung FROM Bl WHERE IDBK=?", pk.IDBk);

                            if (pk.Bk.Bl != null)
                            {
                                foreach (Bl item in pk.Bk.Bl)
                                {
                                    // BL_Bez is filtered by the session content language, so a Bl
                                    // without a name in that language gets an empty list.
                                    item.BL_Bez = tortenixDB?.Query<BL_Bez>("SELECT Bezeichnung FROM BL_Bez WHERE IDBL=? AND IDSK=?", item.ID, sessionService.IDContentLanguage);
                                }
                            }
                        }

                        // This Fi query also reads ZUSATZINFO4, which GetPkById and GetAllPk do
                        // not select.
                        pk.Fi = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ, ZUSATZINFO4 FROM Fi WHERE ID=? LIMIT 1", pk.IDFi));
                        pk.Pl = GetPlListByIdPk(pk.ID);
                        pk.PKZusatzfelder = tortenixDB?.Query<PKZusatzfelder>("SELECT id, Inhalt, IDPk FROM PKZusatzfelder WHERE IDPK=?", pk.ID);
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Same graph as GetPkByIdServer, but keyed by local ID. Bl here also loads
        /// DynamischerRisikofaktor, and Fi is read without ZUSATZINFO4.
        /// </summary>
        public Pk GetPkById(int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Pk pk = null;

                try
                {
                    pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE ID=? LIMIT 1", idPk));

                    if (pk != null)
                    {

                        pk.Bk = FirstOrDefault(tortenixDB?.Query<Bk>("SELECT ID, Nummer FROM Bk WHERE ID=? LIMIT 1", pk.IDBk));

                        if (pk.Bk != null)
                        {
                            pk.Bk.Bl = tortenixDB?.Query<Bl>("SELECT ID, Note1, IDBk, Bewertung, DynamischerRisikofaktor FROM Bl WHERE IDBK=?", pk.IDBk);

                            if (pk.Bk.Bl != null)
                            {
                                foreach (Bl item in pk.Bk.Bl)
                                {
                                    item.BL_Bez = tortenixDB?.Query<BL_Bez>("SELECT Bezeichnung FROM BL_Bez WHERE IDBL=? AND IDSK=?", item.ID, sessionService.IDContentLanguage);
                                }
                            }
                        }

                        pk.Fi = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ FROM Fi WHERE ID=? LIMIT 1", pk.IDFi));
                        pk.Pl = GetPlListByIdPk(idPk);
                        pk.PKZusatzfelder = tortenixDB?.Query<PKZusatzfelder>("SELECT id, Inhalt, IDPk FROM PKZusatzfelder WHERE IDPK=?", idPk);
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Loads only the Pk row itself. Bk, Fi, Pl and PKZusatzfelder are left unfilled, so
        /// callers needing them must use GetPkById.
        /// </summary>
        public Pk GetPkByIdForDetails(int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Pk pk = null;

                try
                {
                    pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE ID=? LIMIT 1", idPk));
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Returns ID, idServer and AeDat of all Pk rows whose IDFi is in the list. The IDs are
        /// written into the SQL text rather than bound as parameters.
        /// </summary>
        public List<Pk> GetPkByIdFi(List<int> idFi)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<Pk> pk = null;

                // Builds "3,7,12" from [3,7,12]: each id gets a trailing comma and the last comma
                // is removed. An empty list leaves fis empty and yields "IN()".
                string fis = "";

                // This loop runs outside the try block, so a null list throws to the caller
                // instead of being recorded in taskResult.
                foreach (int item in idFi)
                {
                    fis += item + ",";
                }

                if (fis.Length > 0)
                    fis = fis.Remove(fis.Length - 1, 1);

                try
                {
                    pk = tortenixDB?.Query<Pk>("SELECT ID,idServer, AeDat FROM Pk WHERE IDFi IN(" + fis + ")");
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// String overload of the list lookup. Because the text is spliced into SQL, it keeps only
        /// the pieces that parse as integers.
        /// </summary>
        public List<Pk> GetPkByIdFi(string idFi)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<Pk> pk = null;

                // Example: " 4, x,9 " splits into " 4", " x", "9 ", trims to "4", "x", "9", and
                // keeps "4,9". Null is treated as an empty string, which produces an empty IN
                // list.
                string fis = string.Join(",", (idFi ?? "").Split(',').Select(x => x.Trim()).Where(x => int.TryParse(x, out int value)));

                try
                {
                    pk = tortenixDB?.Query<Pk>("SELECT ID,idServer, AeDat FROM Pk WHERE IDFi IN(" + fis + ")");
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Returns a Pk in which only isHtml_HtmlKommentar is filled; all other properties keep
        /// their defaults.
        /// </summary>
        public Pk GetIsHtmlKommentarKlartext(int idpk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Pk pk = null;

                try
                {
                    // The null-conditional operator short-circuits the whole chain, so a null
                    // connection yields null here instead of an exception from FirstOrDefault.
                    pk = tortenixDB?.Query<Pk>("SELECT isHtml_HtmlKommentar FROM PK WHERE ID=? LIMIT 1", idpk).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return pk;
            }
        }

        /// <summary>
        /// Loads the full Pk row with all columns of its Pl rows and PKZusatzfelder. For each Pl it
        /// also loads the PL_TB and PLAnhang rows, so the result holds the complete tree below one
        /// record.
        /// </summary>
        public Pk GetPkByIdForXml(int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Pk pk = null;

                try
                {
                    pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT * FROM Pk WHERE ID=? LIMIT 1", idPk));

                    if (pk != null)
                    {
                        pk.Pl = tortenixDB?.Query<Pl>("SELECT * FROM PL WHERE IDPk=?", idPk);
                        pk.PKZusatzfelder = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE IDPK=?", idPk);

                        // One pair of queries runs per Pl row. For a record with 20 positions that
                        // is 40 extra queries under the lock.
                        foreach (Pl pl in pk.Pl)
                        {
                            pl.PL_TB = tortenixDB?.Query<PL_TB>("SELECT * FROM Pl_Tb WHERE IDPL=?", pl.ID);
                            pl.PLAnhang = tortenixDB?.Query<PLAnhang>("SELECT * FROM PlAnhang WHERE IDPL=?", pl.ID);
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }
                return pk;
            }
        }

        /// <summary>
        /// Returns only the Ck rows whose Status is 0, with all columns. A read error yields null
        /// rather than an empty list.
        /// </summary>
        public List<Ck> GetCks()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<Ck> ck = null;

                try
                {
                    ck = tortenixDB?.Query<Ck>("SELECT * FROM Ck WHERE Status = 0");
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.DatabaseReadError, e);
                    TaskResultHandling();
                    return null;
                }

                return ck;
            }
        }
        #endregion
    }

}
