/*
 * Declares a three-member contract whose implementations supply the string-based behaviour its
 * callers depend on.
 */
using Xamarin.Forms;

namespace App1
{
    public interface IClipBoard
    {
        void Cut(string selectedtext);

        string dados(string escola, string nomeAluno, string codigo, string foto, string curso, string token, string etapa, string turma);

        string dispositivoSize();
    }
}
