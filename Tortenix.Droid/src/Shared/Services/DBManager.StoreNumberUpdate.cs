/*
 * Loads a Pl's Fr and its language-specific Fr_Bez through several query styles and logs each
 * one's elapsed milliseconds; separately, sends PKs until the server accepts them, then rebuilds
 * the Fi table from its current mapping and, for one customer, rewrites Fi numbers into
 * alphanumeric form. Both methods work on the shared tortenixDB connection. LinqTest reopens it
 * when it is null. PKsInDatenÜbernehmen reports any exception through taskResult and
 * TaskResultHandling and returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross;
using Newtonsoft.Json;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.ViewModels;
using SQLite;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Each lookup below writes pl.Fr when it finds a row, so the last successful variant
        /// decides the final value. The stopwatch is restarted before each variant so every logged
        /// time covers only that variant.
        /// </summary>
        private void LinqTest(Pl pl)
        {
            if (tortenixDB == null) { ReopenTortenixDatabase(); }
           
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // Where only builds a deferred query: Count() and ElementAt(0) each run their own
            // query against the database.
            var fr = tortenixDB?.Table<Fr>().Where(entry => entry.ID == pl.IDFr);
            if (fr != null && fr.Count() > 0)
            {
                pl.Fr = fr.ElementAt(0);
            }
            Trace.Info("Stopwatch Fr mit Where " + sw.ElapsedMilliseconds, "LinqTest");
            sw = System.Diagnostics.Stopwatch.StartNew();


            // Get looks the row up by primary key rather than through a WHERE expression.
            var fr2 = tortenixDB?.Get<Fr>(pl.IDFr);
            if (fr2 != null)
            {
                pl.Fr = fr2;
            }
            Trace.Info("Stopwatch Fr mit Get " + sw.ElapsedMilliseconds, "LinqTest");
            sw = System.Diagnostics.Stopwatch.StartNew();


            // The integer ID is concatenated straight into the SQL text, so no parameter array is
            // needed.
            var fr3 = tortenixDB?.Query<Fr>("SELECT * FROM Fr WHERE ID=" + pl.IDFr);
            if (fr3 != null && fr3.Count > 0)
            {
                pl.Fr = fr3[0];
            }
            Trace.Info("Stopwatch Fr mit Query " + sw.ElapsedMilliseconds, "LinqTest");
            sw = System.Diagnostics.Stopwatch.StartNew();

            var fr4 = tortenixDB?.Table<Fr>().FirstOrDefault(entry => entry.ID == pl.IDFr);
            if (fr4 != null)
            {
                pl.Fr = fr4;
            }
            Trace.Info("Stopwatch Fr mit SingeOrDefault " + sw.ElapsedMilliseconds, "LinqTest");
            sw = System.Diagnostics.Stopwatch.StartNew();
            
            // Fr_Bez is loaded only when one of the Fr lookups succeeded. Each variant replaces
            // the list with a one-element list holding the first match for the current content
            // language.
            if (pl.Fr != null)
            {
                var cultureId = sessionService.IDContentLanguage;
                object[] empty = { };
                sw = System.Diagnostics.Stopwatch.StartNew();
                // This lambda reads sessionService.IDContentLanguage directly, while the other two
                // variants use the cultureId copy taken above.
                var fr_Bezs = tortenixDB?.Table<Fr_Bez>().Where(entry => entry.IDFr == pl.Fr.ID && entry.IDSk == sessionService.IDContentLanguage);
                if (fr_Bezs != null && fr_Bezs.Count() > 0)
                {
                    pl.Fr.Fr_Bez = new List<Fr_Bez> { fr_Bezs.ElementAt(0) };
                }
                Trace.Info("Stopwatch Fr_Bez mit Where " + sw.ElapsedMilliseconds, "LinqTest");
                sw = System.Diagnostics.Stopwatch.StartNew();
                var fr_Bezs2 = tortenixDB?.Query<Fr_Bez>("SELECT * FROM Fr_Bez WHERE IDFr=" + pl.Fr.ID + " AND IDSk=" + cultureId, empty);
                if (fr_Bezs2 != null && fr_Bezs2.Count > 0)
                {
                    pl.Fr.Fr_Bez = new List<Fr_Bez> { fr_Bezs2[0] };
                }
                Trace.Info("Stopwatch Fr_Bez mit Query " + sw.ElapsedMilliseconds, "LinqTest");
                sw = System.Diagnostics.Stopwatch.StartNew();
                var fr_Bez = tortenixDB?.Table<Fr_Bez>().FirstOrDefault(entry => entry.IDFr == pl.Fr.ID && entry.IDSk == cultureId);
                if (fr_Bez != null)
                {
                    pl.Fr.Fr_Bez = new List<Fr_Bez> { fr_Bez };
                }
                Trace.Info("Stopwatch Fr_Bez mit FirstOrDefault " + sw.ElapsedMilliseconds, "LinqTest");
            }
           

        }

        private static readonly object locker = new object();

        /// <summary>
        /// Returns true after the table rebuild, or early when GetAllFi yields null, and returns
        /// false once an exception has been reported.
        /// </summary>
        public async Task<bool> PKsInDatenÜbernehmen(LocalUser user)
        {
            try
            {
                bool sent = false;
                // The 4-second sleep follows every attempt, including the successful one, and it
                // blocks the calling thread instead of awaiting.
                while (!sent)
                {
                    sent = await PksSenden(user);
                    Thread.Sleep(4000);
                }

                // Restores any Fi_old left by an interrupted earlier run, otherwise the rename below
                // would fail.
                if ((tortenixDB?.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type='table' AND lower(name)='fi_old'") ?? 0) > 0)
                {
                    tortenixDB?.Execute("drop table if exists Fi");
                    tortenixDB?.Execute("ALTER TABLE Fi_old RENAME TO Fi;");
                }
                // Renaming first lets CreateTable build a fresh Fi from the current class mapping.
                // The INSERT…SELECT then copies only the listed columns over from Fi_old.
                tortenixDB?.Execute("ALTER TABLE Fi RENAME TO Fi_old;");

                var assembly = Assembly.GetAssembly(typeof(LocalUser));
                // The Fi type is resolved by name from the assembly that holds LocalUser. This
                // line has no null guard on tortenixDB, unlike the lines around it.
                tortenixDB.CreateTable(assembly.GetType("Tortenix.Core.Database.Tables.Fi"));
                tortenixDB?.Execute("INSERT INTO Fi (ID,Nummer,Bezeichnung,Ort,Kommentar,AeDat,Statuspassiv,Land,Strasse,PLZ,AeNam,Zusatzinfo,ExportKanzlei,ExportLKA,VertragsstrOrFangpr,Zusatzinfo2,Zusatzinfo3,Zusatzinfo4,Result,Latitude,Longitude,NummerAlpha) " +
                                 "SELECT ID,Nummer,Bezeichnung,Ort,Kommentar,AeDat,Statuspassiv,Land,Strasse,PLZ,AeNam,Zusatzinfo,ExportKanzlei,ExportLKA,VertragsstrOrFangpr,Zusatzinfo2,Zusatzinfo3,Zusatzinfo4,Result,Latitude,Longitude,NummerAlpha " +
                                 "FROM Fi_old; ");
                tortenixDB?.Execute("DROP TABLE FI_old");
                // Seeds NummerAlpha from the numeric Nummer for every row not yet converted.
                tortenixDB?.Execute("update fi set nummeralpha = nummer where nummer <> 0 or nummeralpha is null");

                // The option handling and number conversion below run only for the ELVONIA
                // customer.
                if (Mvx.IoCProvider.Resolve<IAppService>().GetKunde() == "ELVONIA")
                {
                    OptionenWebPos elvoniaNumeric = GetOptionenWebPos("FilialnummerAlphanumerisch", (int)Enums.OptionenStatus.Allgemein);

                    // A missing option is created under the first OptionenWeb row with Status 3,
                    // set to 1. If no such row exists, the option stays null and no option change
                    // is made.
                    if (elvoniaNumeric == null)
                    {
                        var owid = FirstOrDefault(tortenixDB?.Query<OptionenWeb>("SELECT * FROM OptionenWeb WHERE Status = 3"));
                        if (owid != null)
                        {
                            OptionenWebPos owp = new OptionenWebPos();
                            owp.Bezeichnung = "FilialnummerAlphanumerisch";
                            owp.IDOptionenWeb = owid.id;
                            owp.WertInt = 1;
                            elvoniaNumeric = owp;
                            InsertEntry(elvoniaNumeric, typeof(OptionenWebPos));
                        }
                    }

                    // An option that already exists with value 0 is switched to 1.
                    if (elvoniaNumeric != null && elvoniaNumeric.WertInt == 0)
                    {
                        elvoniaNumeric.WertInt = 1;
                        UpdateEntry(elvoniaNumeric);
                    }

                    var fis = GetAllFi();
                    if (fis == null)
                    {
                        return true;
                    }

                    foreach (Fi fi in fis)
                    {
                        // Only rows still carrying a numeric Nummer are converted. Setting Nummer
                        // to 0 keeps them from being converted again and from being reseeded by
                        // the update above. Example: NummerAlpha "65123" gives 65, then "A", then
                        // "A123".
                        if (fi.Nummer != 0)
                        {
                            // A non-numeric prefix or a Bezeichnung shorter than 8 characters
                            // throws here or at the Substring below. The catch block then turns
                            // this into a false result.
                            int charNum = Convert.ToInt32(fi.NummerAlpha.Substring(0, 2));
                            string first = char.ConvertFromUtf32(charNum);
                            fi.NummerAlpha = first + fi.NummerAlpha.Substring(2, fi.NummerAlpha.Length - 2);
                            fi.Nummer = 0;
                            fi.Zusatzinfo = null;
                            fi.Bezeichnung = fi.Bezeichnung.Substring(8);
                            UpdateEntry(fi);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is recorded under the Alle_PKsLoeschen code before the result
                // handling runs.
                taskResult.SetError(Enums.ErrorCode.Alle_PKsLoeschen, e);
                TaskResultHandling(false, true, false);

                return false;
            }

            return true;
        }

    }
}
