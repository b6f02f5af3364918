/*
 * Checks conversions and helpers that work without the scenario rows. These include parsing tablet
 * records built by Registros into sflPedido, sflItemPedido and sflVisitaNegativa, and reading the
 * filter strings "KEY=value|…" and "ID=a,b". They also cover fixed reference records, the
 * working-day difference and the id built from a representative and a timestamp. Most tests share
 * an SflFrameMobile for representative 1, company 1 and "daldeno".
 */
using System;
using System.Collections.Generic;
using Daldeno.Business;
using Xunit;

namespace Daldeno.Tests
{
    /// <summary>
    /// Jobs que não vão ao banco: conversão dos registros do tablet, filtros, registros fixos, dias úteis e ids
    /// </summary>
    public class FixosTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so this object is not shared between tests.
        /// </summary>
        private SflFrameMobile mobile = new SflFrameMobile(1, 1, "daldeno");

        [Fact]
        public void convertePedidoLeCabecalhoEItens()
        {
            string reg = Registros.Pedido("PED-A", 123, "01", "05/03/2026", "250.75", "obs", 2, "-23.5505", "-46.6333");
            string[] itens = { Registros.Item("PED-A", 1, "IT0001", 10, "12.50", "3.20", "40.00"), Registros.Item("PED-A", 2, "IT0002", 3, "7", "1.5", "10.5") };
            sflPedido pedido;
            sflItemPedido[] itensPedido;

            mobile.convertePedido(reg, itens, out pedido, out itensPedido);

            // The order id is expected right-padded to 22 characters.
            Assert.Equal("PED-A".PadRight(22), pedido.idPedido);
            Assert.Equal(new DateTime(2026, 3, 5), pedido.dataPedido);
            Assert.Equal(new DateTime(2026, 3, 5), pedido.dataEntrega);
            Assert.Equal(123, pedido.codEmitente);
            Assert.Equal(30, pedido.codCondPagto);
            Assert.Equal(2.50m, pedido.percDescFin);
            Assert.Equal(250.75m, pedido.valTotPedido);
            Assert.Equal(2, pedido.codEmpresa);
            Assert.Equal(-23.5505m, pedido.latitude);
            Assert.Equal(-46.6333m, pedido.longitude);
            // The observation is expected padded to a fixed 150 characters.
            Assert.Equal(150, pedido.obsPedido.Length);
            Assert.Equal(2, itensPedido.Length);
            Assert.Equal(12.50m, itensPedido[0].qtdKg);
            Assert.Equal("IT0002", itensPedido[1].itCodigo);
            Assert.Equal(2, itensPedido[1].sequencia);
            // Item validity is expected as 31 December of the order year.
            Assert.Equal(new DateTime(2026, 12, 31), itensPedido[1].dataValidade);
        }

        [Fact]
        public void convertePedidoSemGpsEAparado()
        {
            // TrimEnd removes trailing blanks, so the conversion has to accept a record shorter
            // than full width. Blank GPS fields are expected as 0.
            string reg = Registros.Pedido("PED-B", 5, "01", "05/03/2026", "10", "", 1, "", "").TrimEnd();
            sflPedido pedido;
            sflItemPedido[] itensPedido;

            mobile.convertePedido(reg, new string[0], out pedido, out itensPedido);

            Assert.Equal(0m, pedido.latitude);
            Assert.Equal(0m, pedido.longitude);
            Assert.Equal(1, pedido.codEmpresa);
            Assert.Empty(itensPedido);
        }

        [Fact]
        public void converteVisitaNegativaLeCamposEGpsEmBranco()
        {
            sflVisitaNegativa visita;
            // Latitude is filled and longitude is blank, so each GPS field is read on its own.
            mobile.converteVisitaNegativa(Registros.Visita("02/03/2026", 77, 4, "fechado", 2, "VIS-1", "-23.5", ""), out visita);

            Assert.Equal(new DateTime(2026, 3, 2), visita.data);
            Assert.Equal("10:15", visita.hora);
            Assert.Equal(77, visita.codEmitente);
            Assert.Equal(4, visita.codMotivo);
            Assert.Equal(2, visita.codEmpresa);
            Assert.Equal("VIS-1".PadRight(22), visita.idVisita);
            Assert.Equal(-23.5m, visita.latitude);
            Assert.Equal(0m, visita.longitude);
            // A malformed date is expected to raise FormatException instead of a default value.
            Assert.Throws<FormatException>(() => mobile.converteVisitaNegativa("20xx/03/2026", out visita));
        }

        [Fact]
        public void concatenaFiltroStringLeAsTresFormas()
        {
            DateTime ini = new DateTime(1900, 1, 1), fim = ini;
            int empresa = 0, precisao = 0;
            // A leading pipe and an unknown key (XX) are expected to be ignored.
            mobile.concatenaFiltroString("|DI=01/03/2026|DF=31/03/2026|EMP=2|XX=1", ref ini, ref fim, ref empresa);
            Assert.Equal(new DateTime(2026, 3, 1), ini);
            Assert.Equal(new DateTime(2026, 3, 31), fim);
            Assert.Equal(2, empresa);

            ini = fim = new DateTime(1900, 1, 1);
            // In the overload with precisao, a missing DF leaves fim unchanged and a trailing pipe
            // is tolerated.
            mobile.concatenaFiltroString("DI=02/04/2026|PR=50|", ref ini, ref fim, ref precisao, ref empresa);
            Assert.Equal(new DateTime(2026, 4, 2), ini);
            Assert.Equal(new DateTime(1900, 1, 1), fim);
            Assert.Equal(50, precisao);

            List<int> clientes = new List<int>();
            // An empty entry between commas is skipped, but a non-numeric one throws.
            mobile.concatenaFiltroString("ID=1,2,,3", ref clientes);
            Assert.Equal(new List<int> { 1, 2, 3 }, clientes);
            Assert.Throws<FormatException>(() => mobile.concatenaFiltroString("ID=1,x", ref clientes));
        }

        [Fact]
        public void registrosFixos()
        {
            SflFrameMobile empresa2 = new SflFrameMobile(1, 2, "cavalo");
            Assert.Equal("000:{'0.92'}\r\n", mobile.getVersaoSfl().ToString());
            Assert.Equal("001:{1,'Daldeno','S'}\r\n001:{2,'Marca Dois','N'}\r\n", mobile.getEmpresa().ToString());
            Assert.Equal("030:{2,1,'Carteira'}\r\n030:{2,2,'Duplicata'}\r\n030:{2,3,'Cheque'}\r\n", empresa2.getFormaPagto().ToString());
            string capacidade = empresa2.getCapacidadeCompra().ToString();
            Assert.StartsWith("873:{2, 'P','0 a 120 mil'}\r\n", capacidade);
            Assert.EndsWith("873:{2, 'S','601 mil +'}\r\n", capacidade);
        }

        [Fact]
        public void getDiferencaDiasUteisPulaFimDeSemana()
        {
            PropMethodsOutput prop = new PropMethodsOutput(1);
            DateTime sexta = new DateTime(2026, 3, 6), segunda = new DateTime(2026, 3, 9);
            // Friday to the next Monday is −1: the weekend does not count, and the sign follows
            // first minus second.
            Assert.Equal(-1, prop.getDiferencaDiasUteis(sexta, segunda));
            Assert.Equal(1, prop.getDiferencaDiasUteis(segunda, sexta));
            Assert.Equal(0, prop.getDiferencaDiasUteis(sexta, sexta));
        }

        [Fact]
        public void getIdJuntaRepresentanteEData()
        {
            PropMethodsOutput prop = new PropMethodsOutput(42);
            // Id = representative padded to six digits + yyyyMMddHHmmss + hundredths of a second:
            // 42 → "000042", 123 ms → "12", and 70 ms → "07".
            Assert.Equal("0000422026030609051712", prop.getId(new DateTime(2026, 3, 6, 9, 5, 17, 123)));
            Assert.Equal("0000422026030609051707", prop.getId(new DateTime(2026, 3, 6, 9, 5, 17, 70)));
        }
    }
}
