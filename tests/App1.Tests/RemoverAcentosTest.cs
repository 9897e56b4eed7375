/*
 * Tests that removerAcentos.remover strips diacritics and encodes spaces as %20, leaving other URL
 * characters unchanged.
 */
using App1;
using Xunit;

namespace App1.Tests
{
    public class RemoverAcentosTest
    {
        [Fact]
        public void FoldsAccentsEncodesSpacesAndKeepsTheRest()
        {
            // For example, "Médio" must become "Medio" and the uppercase "Ä" must fold to "A".
            Assert.Equal("http://x.example/a?turma=1%20Serie%20Medio&c=Educacao&d=Ac",
                removerAcentos.remover("http://x.example/a?turma=1 Série Médio&c=Educação&d=Äç"));
        }
    }
}
