/*
 * Replaces common accented Latin letters with unaccented ones and encodes spaces as %20.
 */
using System;

namespace App1
{
    public class removerAcentos
    {
        public static string remover(string texto)
        {
            string NormalText = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";

            string TextWithOutSymbols = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

            // Each character is swapped for the one at the same index in the second string; texto
            // must not be null.
            for (int i = 0; i < NormalText.Length; i++)
            {
                texto = texto.Replace(NormalText[i].ToString(), TextWithOutSymbols[i].ToString());
            }

            try
            {
                // For example, São Paulo becomes Sao%20Paulo.
                texto = texto.Replace(" ", "%20");
            }
            catch
            {

            }
            
            return texto;
        }
    }
}
