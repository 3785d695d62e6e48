/*
 * Substitutes characters in strings with fixed character tables, in two independent reversible
 * schemes. Code maps each character by its position in a plain alphabet to the same position in
 * one of eleven tables. The table changes per character, using a key derived from an algorithm
 * number; with algorithm 0 the key is random and is appended as an extra last character, so
 * decoding can recover it. CodePassword picks one of nine tables at random, records that choice
 * and the length in a two-character header, and pads the result. Small helpers for masking and
 * null handling sit alongside.
 */
using System;
namespace MaPSetup.CodeBehind.Classes
{
    static class Encryptor
    {
        /// <summary>
        /// Gives the literal text 'null', quotes included, for a null string and the string itself
        /// otherwise, so a null shows as visible text when concatenated.
        /// </summary>
        public static string ToNullableString(this string p_checked_string)
        {
            return p_checked_string ?? "'null'";
        }

        /// <summary>
        /// Null gives an empty string, and a ToString result of null also falls back to empty, so
        /// callers can Trim or parse the result without null checks.
        /// </summary>
        public static String NullToEmptyElseToString(this object value) => value != null ? value.ToString() ?? "" : "";

        /// <summary>
        /// Masks a password with one asterisk per character: "abc" gives "***", and null or empty
        /// gives an empty string.
        /// </summary>
        public static String SkrytHeslo(String heslo)
        {
            String result = "";
            if (! string.IsNullOrEmpty(heslo))
                for (int i = 0; i < heslo.Length; i++)
                    result += "*";
            return result;
        }

        /// <summary>
        /// Encodes when ab_code is true and decodes otherwise. ai_algoritmus must be 0 or 14..156;
        /// any other value gives an empty string, null input gives null and empty input gives
        /// empty. Both directions need the same algorithm number. For 0 the encoder picks a random
        /// key and stores it in a trailing character, which the decoder strips and reads.
        /// </summary>
        public static String Code(String as_text, bool ab_code, int ai_algoritmus)
        {
            // Dekodovany text
            string ls_dekodovany = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzáÁäÄąĄčČćĆďĎéÉěĚëËęĘíÍĺĹľĽłŁňŇńŃóÓôÔöÖőŐŕŔřŘśŚšŠťŤúÚůŮüÜűŰýÝźŹžŽżŻ[\\]^_`{|}~§°×ß÷";

            int as_textlen;
            int li_datalen;
            String ls_rslt;      // Rezultujici retezec

            // Kodovane texty
            String[] ls_text = { "6789:;<=>?@ABCDKLMNEFGHIJţ!\"#$%&Ţ()*+,-./012345mnopOPQRSTUiqrs×ß÷tuvVWXYZ[\\]^_`abcdeĄčČćĆďĎéÉěĚëËęĘfghwxyzŐŕŔřŘśŚ{|}~áÁäÄąjklíÍĺĹľĽłŁňŇńŃóÓôÔöÖőšŠťŤúÚůžŽżŻ§°ŮüÜűŰýÝźŹ",
                                 "*+,-.ţ!\"#$%&Ţ()/012@ABCD3456789:;<=>?EFGHIJKXYZ[\\]LMNOPQRSTUVW^_`abcdpqrstuvwxefghijklmnoyz{|ĆďĎéÉě}~áÁäÄąĄčČćĚëËęňŇńŃóĘíÍĺĹľĽłŁÓôÔöÖőŐŕŔüÜűŰýÝźŹžřŘśŚšŠťŤúÚůŮŽżŻ×ß÷§°",
                                 "ABCÝźŹß÷ţ!\"#$%789:DEFG56defghijklĄčČćĆďŃóÓôÔöÖőŐžŽHIJKLMNOPQmnopqrst;<=>?@uvwxyz{|}~áÁäÄąĎéÉěĚëËęĘíÍĺĹľĽłŁňŇńRSTUVWXYZ[\\]^_`abc&Ţ()*+,-./01234żŻ§°×ŕŔřŘśŚšŠťŤúÚůŮüÜűŰý",
                                 "stuvwxyz{|}~áÁäńŃóÓôÜűŰýÝźÄąĄčČćĆďĎéÔöŘśŚšŠťŤúÚÖőŐŕŔřůţ!\"#%ŮüÉěĚëËęĘ$&Ţ()*+,-./01234567íÍĺĹľĽłŁňŇŹžŽżŻ§°×defghijkß÷89:JKLMNOPQRSTUV;<=>?@ABCDEFGHIWXYZ[\\]^_`abclmnopqr",
                                 "JKLMTUVWXYZ[\\NOPQRS]^_`abcdetu×ß÷vwxyz{|}~áÁäfghijklmŻ§°nopqrsÄąĄčČţ!\"#$%3456789:;&Ţ()*+,-./012<=>?@ABCűŰýÝźŹžŽżDEFGHIÜćĆďÍĺĹľĽłŁĎéÉěĚëËęĘíňŇńŃóÓôŕŔřŘśŚšŠťÔöÖőŐŤúÚůŮü",
                                 "67*+,4589:;<=>-./0123UVWXYZ[\\]^_`FGHIJKLMNOPQabcd?@ABCDERSTefghiţ!\"#$%&Ţ()jkąĄčČtuvwxyzËęĘíÍĺÖőlmnoĹľĽ{|}~áÁäÄŐŕŽżŻ§°×ß÷ŔřŘśŚëłŁňŇńŃóÓôÔöŮüÜűŰýšŠťŤúÚůćĆďĎéÉpqrsěĚÝźŹž",
                                 "mnoňŇńRSŚšŠťŤúÚůŮüÜTUVWXYZ[\\ţ!\"#$%789:ABCDEFPQpqrst;<=>?@uvwxghijklĄčČćěĚëËęĘíÍĺĹľĽłŁ]^_`abc&ĆďŃóÓôyz{|}~áÁäÄąĎéÉŢ()*+,G56defÔöÖőŐžŽHIJKLMNO-./01234żŻřŘśűŰýÝźŹß÷§°×ŕŔ",
                                 "()*+,-./ĚëËęĘfghwxyz6789:;<=>?@ABGHIJţ!\"#$%&Ţ012345KLMNOPQXYZ[\\]^_`abcdemnopĄčČćĆďĎéÉěŐŕŔřŘśŚ{|}~áÁäÄąjklRSTUiqrstuvVWíÍĺĹľĽłńŃóÓô×ß÷ŮüÜűŰýÔöÖőšŠťŤúÚůžŽżŻŁňŇ§°ÝźŹCDEF",
                                 "jklmnopqrstţ!\"#$%&Ţ()*+,-./0123ĺĹľĽłŁňŇńŃóÓ§ôÔöÖőŐŕŔJKLMužŽNVWXYZ[\\]^_`abcdefghiżŻ°×ß÷vwxyz{|}~áÁäÄąĄčČćĆďĎřŘśŚšŠťŤúÚ456789:;<=>?@ABCDEFGHIéÉěĚëËęĘíÍůŮüÜűŰýÝźŹOPQRSTU",
                                 "012BCDEFGHstuvňŇńŃóÓôIJKţ!\"#$%&ŢčČćĆďĎéÉěĚ()*+,-./LMNOPQRSšŠťŤúÚůŮüÜűŰýÝźŹžŽżŻ§°×TUVWXYZ[\\]^_`abcdefghőŐŕŔřŘijklwxyz{|}~áÁäÄąĄëËęĘíÍĺĹľĽłŁmnopqrÔöÖśŚß÷3456789:;<=>?@A",
                                 "stuvz{|}~áÁäÄąőŐŕŔřŘśŚšŠťŤúÚůŮwxyüÜűŰýÝźŹžŽĄčČćĆÍĺĹľĽłŁňŇńŃóÓôÔöÖżŻ§°×ďĎéÉěĚëËęĘíß÷ţ!\"#$%&Ţ()*+,-./0123GHIopqJKLMNOPQEFSTijklmUVWXYZ[\\]^_`abcdefghR456789:;<=>?@ABCDnr" };
            String c;           // 1 znak
            int li_1poz; // Prava pozic kodov algoritmu (scele cislo)
            int li_2poz; // Leva pozic kod.algoritmu (scele cislo)
            int li_3poz; // pomocny pmt = li_2 + Trunc (li_1 * i * 0.71)

            if (as_text == null) return null;
            if (ab_code)                                                 // CODE
            {
                as_textlen = as_text.Length;
                ls_rslt = "";
                if (as_textlen < 1) return String.Empty;

                // A fixed algorithm splits into two key parts. For 20, li_1poz = 19 % 13 + 1 = 7
                // and li_2poz = 19 / 13 = 1. Across 14..156, li_1poz spans 1..13 and li_2poz spans
                // 1..11.
                if (ai_algoritmus > 13 && ai_algoritmus < 157)
                {
                    li_1poz = (ai_algoritmus - 1) % 13 + 1;
                    li_2poz = (ai_algoritmus - 1) / 13;

                }
                else if (ai_algoritmus == 0)
                {
                    // Random key: li_2poz is 1..10 and li_1poz is 1..12, since the upper bound of
                    // Next is exclusive.
                    Random tmp = new Random();
                    li_2poz = tmp.Next(1, 11); //'RANDOM (10) + 1
                    li_1poz = tmp.Next(1, 13); //'RANDOM (12) + 1
                }
                else
                {
                    return String.Empty;
                }
                // Provedu zakodovani
                for (int i = 1; i <= as_textlen; ++i)
                {
                    // Positions in the loop are 1-based, so character i sits at index i - 1. A
                    // character missing from ls_dekodovany aborts the whole encoding with an empty
                    // string.
                    c = as_text.Substring(i - 1, 1);
                    li_datalen = ls_dekodovany.IndexOf(c);                     // ORD()
                    if (li_datalen < 0) return String.Empty;                  // HALT;


                    // The table for position i is (li_2poz + trunc(li_1poz * i * 0.71)) % 11 + 1,
                    // so it varies along the text. With li_1poz 7 and li_2poz 1: i = 1 gives 1 +
                    // trunc(4.97) = 5, so table 6; i = 2 gives 1 + trunc(9.94) = 10, so table 11.
                    // The modulus matches the eleven entries of ls_text.
                    li_3poz = li_2poz + Convert.ToInt32(Math.Truncate(li_1poz * i * 0.71));
                    li_3poz = (li_3poz % 11) + 1;
                    // The output character sits at the same index in the chosen table as the input
                    // did in ls_dekodovany; decoding reverses this with IndexOf on that table.
                    c = ls_text[li_3poz - 1].Substring(li_datalen, 1);
                    ls_rslt = ls_rslt + c;
                }
                // Only a random key is stored. li_2poz * 13 + li_1poz - 5 picks the trailer from
                // ls_dekodovany: for li_2poz 3 and li_1poz 5 this is 39, the character at index
                // 38.
                if (ai_algoritmus == 0)
                {
                    li_2poz = (li_2poz * 13) + li_1poz - 5;
                    c = ls_dekodovany.Substring(li_2poz - 1, 1);
                    ls_rslt = ls_rslt + c;
                }
            }
            else
            {
                as_textlen = as_text.Length;
                ls_rslt = "";
                if (as_textlen < 1) return String.Empty;

                // Derives li_1poz and li_2poz from the algorithm exactly as encoding does, so the
                // per-position table sequence repeats.
                if (ai_algoritmus > 13 && ai_algoritmus < 157)
                {
                    li_1poz = (ai_algoritmus - 1) % 13 + 1;
                    li_2poz = (ai_algoritmus - 1) / 13;
                }
                else if (ai_algoritmus == 0)
                {
                    // The last character is the key trailer; it is removed before the loop so it
                    // is not decoded as text.
                    c = Right(as_text, 1);                              // Zjisteni delky algoritmu z posledniho znaku
                    as_textlen--;
                    as_text = Left(as_text, as_textlen);

                    // Undoes the encoder's offset. The trailer at index 38 gives 38 + 1 + 5 = 44,
                    // then (43 % 13) + 1 = 5 for li_1poz and 43 / 13 = 3 for li_2poz, the pair
                    // used when encoding.
                    li_2poz = ls_dekodovany.IndexOf(c) + 1 + 5;             // Prevod znaku na hodnotu

                    li_1poz = ((li_2poz - 1) % 13) + 1;                      // Prednastav.hodnota Prave_pozi
                    li_2poz = (li_2poz - 1) / 13;                            // Levy_pozice
                }
                else
                {
                    return String.Empty;
                }
                // Provedu dekodovani
                for (int i = 1; i <= as_textlen; ++i)
                {
                    // Recomputes the encoder's table index for position i, so the encoded text
                    // must keep its length and character positions unchanged.
                    li_3poz = li_2poz + Convert.ToInt32(Math.Truncate(li_1poz * i * 0.71));  // Tlaceni na dec. misto
                    li_3poz = (li_3poz % 11) + 1;
                    c = as_text.Substring(i - 1, 1);
                    // The 1-based index found in the table becomes the position in ls_dekodovany,
                    // which restores the original character.
                    li_datalen = ls_text[li_3poz - 1].IndexOf(c, StringComparison.Ordinal) + 1; // ordinal: Mono's culture compare finds "s" in "ß"
                    c = ls_dekodovany.Substring(li_datalen - 1, 1);
                    ls_rslt = ls_rslt + c;
                }
            }
            return ls_rslt;
        }

        /// <summary>
        /// Returns the first length characters, or the whole string when it is shorter; null stays
        /// null.
        /// </summary>
        private static String Left(String input, int length)
        {
            if (input == null) return null;
            int inputLength = input.Length;
            return input.Substring(0, length > inputLength ? inputLength : length);
        }

        /// <summary>
        /// Returns the last length characters, or the whole string when it is shorter; null stays
        /// null.
        /// </summary>
        private static String Right(String input, int length)
        {
            if (input == null) return null;
            int len = input.Length;
            return input.Substring((length > len) ? 0 : (len - length), length > len ? len : length);
        }

        /// <summary>
        /// Encodes a password into a header plus body padded to minLength, or to maxLength once the
        /// encoded text is longer than minLength, and decodes that form back. Encoding throws when
        /// the password plus the two header characters exceeds maxLength. Decoding reads only the
        /// header-declared length, so padding is ignored.
        /// </summary>
        public static String CodePassword(String inText, short minLength, short maxLength, bool ab_code)
        {
            if (inText == null) return null;
            String all_chars;
            String algA, algB, algC, algD, algE, algF, algG, algH, algI;

            // alg[0] is the plain alphabet and alg[1..9] are the substitution tables; a character
            // is replaced by the one at its index in the chosen table. The plain alphabet has no
            // capital U, which lets U serve as an escape marker.
            all_chars = " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTVWXYZ0123456789";
            algA = "cd EFGHIJabKLMNOPQRSTVefghijklmnopqrstuvwxyz456789ABCDWXYZ0123";
            algB = "ijklm nopqrstuvwxabcdefghyzABCDETVWXYZ0123456789FGHIJKLMNOPQRS";
            algC = "tuvwxyzABCDEFGHIefghijklm nopabcVWXYZ0123456789dqrsJKLMNOPQRST";
            algD = "nopqrstuvwxyzABCVWXYZ089DEFGHIJKabc d1234567efghijklmLMNOPQRST";
            algE = "qrstu3456789abcdef ghvwxyzABCDEFGHIJKLMNOPQRSTVWXYZ012ijklmnop";
            algF = "pqrstuvwxyzABCDEFGHIJKLMNOP QRSabcdefghijklmnoTVWX789YZ0123456";
            algG = "uvwxyzABCDEFGHIJ KLMNabcdefghijklmnopqrstOPQTVWXYZ0123456789RS";
            algH = "QRST VWXYZ0123456789jklmnopqrstuvwxyzABCDEFGHabcdefghiIJKLMNOP";
            algI = "HIJKLMNOabcdeQRSTVWXYZ0123456789fghijklm nopqrstuvwxyzABCDEFGP";
            String[] alg = { all_chars, algA, algB, algC, algD, algE, algF, algG, algH, algI };

            string text_out = string.Empty;
            // On the first pass, every character missing from the plain alphabet gets a leading U.
            // If that makes the result too long, a second pass escapes only U itself and copies
            // other unknown characters unchanged.
            bool linechange = true;
            // Encoding repeats until a result fits and has no surrounding whitespace, drawing a
            // new table and new padding on each pass; decoding leaves after one pass.
            while (true)
            {
                if (ab_code)  // Code
                {
                    text_out = "";
                    int ll_ltext = inText.Length;

                    if ((ll_ltext + 2) > maxLength)
                    {
                        throw new Exception("Heslo nesmí být delší než " + (maxLength - 2) + " znaků");
                    }


                    Random rnd = new Random();
                    // Next(9) + 1 chooses table 1..9, never the plain alphabet at index 0.
                    int ll_randon = rnd.Next(9) + 1;

                    for (int ll_num = 0; ll_num < ll_ltext; ++ll_num)
                    {
                        String out2 = inText.Substring(ll_num, 1);
                        int ll_ea = alg[0].IndexOf(out2);
                        if (ll_ea < 0)
                        {
                            if (linechange)
                            {
                                out2 = "U" + out2;
                            }
                            else
                            {
                                if (out2 == "U") out2 = "U" + out2;
                            }
                        }
                        else
                        {
                            out2 = alg[ll_randon].Substring(ll_ea, 1);
                        }
                        text_out = text_out + out2;

                    }
                    int ll_hun = text_out.Length;
                    // Prepends the header: char(table + 75), then char(length + 74). For table 3
                    // and 10 encoded characters these are codes 78 and 84. The decoder subtracts
                    // 74 and 72, which turns them into table + 1 and length + 2.
                    text_out = Convert.ToChar(ll_randon + 74 + 1).ToString() + Convert.ToChar(ll_hun + 74).ToString() + text_out;
                    // Escapes can push the text past maxLength. The first overflow retries without
                    // the general escaping; a second overflow throws.
                    if (text_out.Length > maxLength)
                    {
                        if (linechange)
                        {
                            linechange = false;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Zašifrované heslo přesáhlo maximální délku " + maxLength + " znaků (použijte méně znaků)");
                        }
                    }

                    // Pads with random characters from the same table. With minLength 10 and
                    // maxLength 20, a 12-character text pads to 20, while an 8-character text pads
                    // to 10.
                    short ls_max = text_out.Length > minLength ? maxLength : minLength;
                    while (text_out.Length < ls_max)
                    {
                        text_out = text_out + alg[ll_randon].Substring(
                          rnd.Next(alg[ll_randon].Length), 1);
                    }
                    // Tables contain a space, so the last mapped or padding character can be
                    // whitespace; such a result is discarded and regenerated.
                    if (text_out.Trim() == text_out)
                    {
                        break;
                    }
                }
                //Decode the text
                else
                {
                    bool NoU = false;
                    char[] head = inText.ToCharArray();
                    // desA is table + 1 from the header, so alg[desA - 1] is the encoding table. A
                    // first character outside 1..10 gives an empty result.
                    long desA = head[0] - 74;
                    if (desA < 1 || desA > alg.Length)
                    {
                        return "";
                    }
                    // desB is the encoded length + 2, so the loop reads exactly the encoded body
                    // from index 2 and stops before the padding.
                    long desB = head[1] - 72;
                    for (long i = 2; i < desB; ++i)
                    {
                        char desC = head[(int)i];
                        // A U that is not itself escaped is dropped and marks the next character.
                        // That next character then goes through the lookup below like any other.
                        if (!NoU && desC == 'U')
                        {
                            NoU = true;
                        }
                        else
                        {
                            // Inverse substitution: the character's index in the encoding table
                            // selects the plain character. Characters not found in the table are
                            // kept as they are.
                            int desD = alg[(int)desA - 1].IndexOf(desC);
                            if (desD >= 0)
                            {
                                desC = alg[0].ToCharArray(desD, 1)[0];
                            }
                            text_out += desC;
                            NoU = false;
                        }
                    }
                    break;
                }
            }
            return text_out;
        }
    }
}
