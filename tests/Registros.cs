/*
 * Builds the fixed-width text records that the SflFrameMobile upload methods parse, and sets pt-BR
 * as the culture for the test assembly. Each builder prefixes a two-character record type and pads
 * or zero-fills fields to their width. PadRight never truncates, so an argument longer than its
 * width shifts every field after it.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Daldeno.Tests
{
    /// <summary>
    /// Registros de largura fixa como o tablet os envia, e a cultura pt-BR do host
    /// </summary>
    public static class Registros
    {
        /// <summary>
        /// Runs once when the assembly loads, before any test, so date strings and ToString("N")
        /// values follow pt-BR on any host.
        /// </summary>
        [ModuleInitializer]
        internal static void Cultura()
        {
            CultureInfo ptBr = new CultureInfo("pt-BR");
            CultureInfo.DefaultThreadCurrentCulture = ptBr;
            CultureInfo.DefaultThreadCurrentUICulture = ptBr;
            Thread.CurrentThread.CurrentCulture = ptBr;
        }

        public static string Pedido(string id, int codEmitente, string codEstabel, string dataEntrega, string totPedido, string obs, int codEmpresa, string latitude, string longitude)
        {
            // codEmitente is zero-filled to five digits (7121 becomes "07121") and codEstabel is
            // padded to three; codEmpresa is appended as bare digits, so a value of more than one
            // digit moves latitude and longitude.
            return "10" + id.PadRight(22) + dataEntrega + "09:30" + codEstabel.PadRight(3) + codEmitente.ToString("00000") + "1" + "030" + "2.50 "
                + "LOCAL1".PadRight(12) + dataEntrega + "08:00" + "18:00" + totPedido.PadRight(12) + "0".PadRight(12) + totPedido.PadRight(12)
                + obs.PadRight(150) + "nfe".PadRight(150) + "PC1".PadRight(10) + codEmpresa + latitude.PadRight(30) + longitude.PadRight(30);
        }

        public static string Item(string id, int sequencia, string itCodigo, int qtdCaixa, string qtdKg, string preco, string total)
        {
            // itCodigo is padded to six, which is why responses echo "I712  " with two trailing
            // spaces.
            return "11" + id.PadRight(22) + sequencia.ToString("0000") + itCodigo.PadRight(6) + qtdCaixa.ToString("00000") + qtdKg.PadRight(10)
                + preco.PadRight(10) + total.PadRight(10) + "TAB1".PadRight(8) + "N" + "31/12/2026" + "KG";
        }

        public static string Visita(string data, int codEmitente, int codMotivo, string obs, int codEmpresa, string id, string latitude, string longitude)
        {
            // The visit time is fixed at 10:15, and that time is what the history output is
            // checked against.
            return "20" + data + "10:15" + codEmitente.ToString("00000") + codMotivo.ToString("000") + obs.PadRight(150) + codEmpresa
                + id.PadRight(22) + latitude.PadRight(30) + longitude.PadRight(30);
        }
    }
}
