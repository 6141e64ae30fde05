using System;
using System.Text;
using Tortenix.Core.Utils;

namespace Tortenix.Core.Services
{
    /// <summary>
    /// Symmetric XOR transform wrapped in Base64. The same method encrypts or decrypts, chosen by
    /// the flag, and XOR with the same key char twice restores the input, e.g. 65 ^ 66 = 3 and 3 ^
    /// 66 = 65.
    /// </summary>
    class EncryptService
    {
        private static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        private static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string PwCryptBase64(string Eing, bool verschluesseln)
        {
            string Ausg = "";

            try
            {
                //────────────────────────────────────────────────────────────────────────────────────────────
                // Argument Eing: In dieser Eingabe-Variablen befindet sich der Code, der mit dem verschlüs-
                // selten Passwort verschlüsselt oder entschlüsselt werden soll.
                // Argument Typ: Ein Bool'scher Parameter, ob verschlüsselt oder entschlüsselt werden soll
                // Rückgabe:     Die Variable Ausg enthält den ver- bzw. entschlüsselten Wert.
                //               Ist Eing = null, so ist auch Ausg = null.
                // Parameter:    Kennwort ist nicht aufgeführt, da der umschlüsselnde String gleichzeitig bereits in Kennwort steht
                //               ACHTUNG: Eingabe und Ausgabe können auch Base64 - codierte Werte beinhalten (exklusiv oder normal).
                //────────────────────────────────────────────────────────────────────────────────────────────
                if (Eing == null)
                {
                    return null;
                }
                else
                {
                    // Decoding has to run before the XOR loop, mirroring encryption, which XORs
                    // first and encodes last. Swapping either order breaks the round trip. Invalid
                    // Base64 throws, and the catch turns that into "".
                    if (!verschluesseln)
                    {
                        Eing = Base64Decode(Eing);
                    }

                    int Zeichen;
                    int Kode;
                    for (int Stelle = 0, loopTo = Eing.Length - 1; Stelle <= loopTo; Stelle++)
                    {
                        char Chr = Eing.ToCharArray()[Stelle];
                        // The key is indexed at the input position, so the input must not be
                        // longer than the key string. A longer input throws here.
                        char Chr1 = "XOR_KEY_PLACEHOLDER_XOR_KEY_PLACEHO".ToCharArray()[Stelle];

                        Zeichen = Chr;
                        Kode = Chr1;
                        var XorChr1 = (char)(Zeichen ^ Kode);

                        Ausg = Ausg + XorChr1.ToString();
                    }

                    if (verschluesseln)
                    {
                        // XOR output can contain control characters, so it is Base64-encoded over
                        // its UTF-8 bytes.
                        Ausg = Base64Encode(Ausg);
                    }

                    return Ausg;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown. Callers see them only as the "" returned below,
                // which differs from the null returned for null input.
                Trace.Error("Fehlermeldung: PwCryptBase64; " + ex.Message.ToString() + "; " + ex.StackTrace + Environment.NewLine);
            }

            return "";
        }
    }
}
