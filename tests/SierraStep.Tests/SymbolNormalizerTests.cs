/*
 * Table-driven checks that SymbolNormalizer turns Sierra Chart futures symbols into contract IDs
 * and adjusts prices by instrument root.
 */
using SierraProp.Helpers;
using Xunit;

namespace SierraStep.Tests
{
    public class SymbolNormalizerTests
    {
        /// <summary>
        /// The cases cover a two-digit year, a trailing exchange suffix, a four-digit year cut to
        /// two digits, a one-digit year widened to two, and a non-future that passes through
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData("ESU25", "CON.F.US.EP.U25")]
        [InlineData("MNQZ24-CME", "CON.F.US.MNQ.Z24")]
        [InlineData("CLH2026", "CON.F.US.CLE.H26")]
        [InlineData("6EH5", "CON.F.US.6E.H25")]
        [InlineData("NOTAFUTURE", "NOTAFUTURE")]
        public void ConvertToProjectX_MapsRootMonthAndYear(string sierraSymbol, string contractId)
        {
            Assert.Equal(contractId, SymbolNormalizer.ConvertToProjectX(sierraSymbol));
        }

        /// <summary>
        /// GC is scaled from 2650.1 to 26501, CL is rounded from 76.2417 to 76.24, and ES and a
        /// plain index keep their price.
        /// </summary>
        [Theory]
        [InlineData("GCZ25", 2650.1, 26501)]
        [InlineData("CON.F.US.GCE.Z25", 2650.1, 26501)]
        [InlineData("CLF26", 76.2417, 76.24)]
        [InlineData("ESU25", 5000.25, 5000.25)]
        [InlineData("SPX", 5000.25, 5000.25)]
        public void NormalizePrice_ScalesOrRoundsByRoot(string symbol, double price, double expected)
        {
            // Attribute arguments cannot be decimal, so the doubles are cast here.
            Assert.Equal((decimal)expected, SymbolNormalizer.NormalizePrice(symbol, (decimal)price));
        }
    }
}
