/*
 * Checks the text records the SflFrameMobile download methods produce for representative 601 in
 * "daldeno", against the rows Cenario.Cria inserts. Each expected value can be traced to a literal
 * in Cenario, and today's date is formatted both as dd/MM/yyyy and as yyyyMMdd. The limit test
 * also inserts rows for representative 602 in "cavalo" and reads them through a second instance.
 * semEscala strips trailing decimal zeros before comparisons where the scale of a computed column
 * can vary.
 */
using System;
using System.Text.RegularExpressions;
using Daldeno.Business;
using Xunit;

namespace Daldeno.Tests
{
    /// <summary>
    /// Downloads do tablet (SflFrameMobile get*) sobre o cenário do representante 601 em daldeno
    /// </summary>
    public class MobileDownloadTests
    {
        /// <summary>
        /// Static, so the scenario is built by the first test instance only. xUnit creates one
        /// instance per test, and parallel execution is disabled for the assembly.
        /// </summary>
        private static bool criado;
        private SflFrameMobile mobile;
        private string hoje = DateTime.Today.ToString("dd/MM/yyyy"), hojeSfl = DateTime.Today.ToString("yyyyMMdd");

        public MobileDownloadTests()
        {
            if (!criado)
                Cenario.Cria("daldeno", 601);
            criado = true;
            mobile = new SflFrameMobile(601, 1, "daldeno");
        }

        [Fact]
        public void dadosDeReferencia()
        {
            // Name and userAd come from the rep rows of the scenario, and the last field is the
            // rep's situacao 1.
            Assert.Equal("003:{601,'Rep 601','rep601',1}\r\n", mobile.getVendedor().ToString());
            Assert.Equal("005:{1,'601','Estab 601','S'}\r\n", mobile.getEstabelec().ToString());
            // The final 01/01 is expected although the contact row sets no date.
            Assert.Equal("012:{1,6011,'Contato','Compras','Gerente','1155556666','1','c@x.com',01/01}\r\n", mobile.getContEmit().ToString());
            // Contains: the billing address of the second client, 6012, must appear.
            Assert.Contains("020:{1,6012,'Rua Cob','','B','02000000','Osasco','SP'}", mobile.getEnderecoCobranca().ToString());
            Assert.Equal("025:{1,6011,'PADRAO','Rua Entrega','','Bairro','03000000','Santos','SP'}\r\n", mobile.getLocalEntrega().ToString());
            Assert.Equal("035:{1,601,'30 dias'}\r\n", mobile.getCondPagto().ToString());
            Assert.Equal("040:{1,601,'Canal 601'}\r\n", mobile.getCanalVenda().ToString());
            Assert.Equal("044:{1,601,2,'Regiao'}\r\n", mobile.getRegiaoVenda().ToString());
            Assert.Equal("046:{1,601,2,3,'Area'}\r\n", mobile.getAreaVenda().ToString());
            Assert.Equal("048:{1,601,2,3,4,'SubCanal'}\r\n", mobile.getSubCanalVenda().ToString());
            Assert.Equal("050:{1,601,2,3,4,5,'Setor'}\r\n", mobile.getSetorVenda().ToString());
            Assert.Contains("052:{1,601,'Semanal'}", mobile.getPeriodicidade().ToString());
            Assert.Contains("054:{1,601,'Segunda'}", mobile.getDiaAtendimento().ToString());
            Assert.Contains("500:{1,601,'Fechado'}", mobile.getVisitaNegativa().ToString());
            Assert.Contains("870:{1,'Campinas601','SP'}", mobile.getCadClientesCidades().ToString());
            string canais = mobile.getCadClientesCanal().ToString();
            Assert.Contains("871:{1,'VAREJO','Varejo'}", canais);
            // BARCOS exists as a channel, but it is expected to be left out.
            Assert.DoesNotContain("BARCOS", canais);
            Assert.Contains("872:{1,'VAREJO','S601','Sub'}", mobile.getCadClientesSubCanal().ToString());
        }

        [Fact]
        public void precosELinhas()
        {
            // The start date is expected as 19000101, since the promotion row sets none. The end
            // date is ten days from today.
            Assert.Equal("060:{1,'601',6011,'I601',9.90,19000101," + DateTime.Today.AddDays(10).ToString("yyyyMMdd") + "}\r\n", mobile.getPrecoPromo().ToString());
            Assert.Equal("065:{1,6011,150.00}\r\n", mobile.getPedidoMinimoAprov().ToString());
            Assert.Contains("250:{1,601,'Grupo'}", mobile.getGrupoLinha().ToString());
            Assert.Contains("260:{1,601,601,'Familia comercial'}", mobile.getCategoriaLinha().ToString());
            Assert.Contains("270:{1,601,601,601,'Familia comercial'}", mobile.getLinha().ToString());
            Assert.Equal("300:{1,6011,601,'T601'}\r\n", mobile.getTabPreCliente().ToString());
            // Only the start is compared: the end date moves with today.
            Assert.StartsWith("320:{1,'T601',5.00,3.00," + Cenario.mes.ToString("yyyyMMdd") + ",", mobile.getTabelaPreco().ToString());
            // The price row has no end date, and 99991231 is expected in its place.
            Assert.Equal("350:{1,'T601','I601',32.05," + Cenario.mes.ToString("yyyyMMdd") + ",99991231}\r\n", mobile.getPreco().ToString());
            Assert.Equal("230:{1,601,'I601',100.00,40.00}\r\n", mobile.getDisponibilidade().ToString());
        }

        [Fact]
        public void itensComplementoEFamiliaUmaVez()
        {
            string itens = mobile.getItem().ToString();
            Assert.Equal("200:{1,'I601','Item I601','It','KG','789',12,6,5,0.00,5.00,'A'}\r\n200:{1,'I601B','Item I601B','It','KG','789',12,6,5,0.00,5.00,'A'}\r\n", itens);
            Assert.StartsWith("220:{1,'I601','R','Compl','KG','90 dias','Seco','Caixa','Nacional','Marca'}\r\n", mobile.getItemComplement().ToString());
            // Two items in family 7 must still yield a single family record.
            Assert.Equal("240:{1,7,'Familia 7'}\r\n", mobile.getFamilia().ToString());
        }

        [Fact]
        public void clientesHorariosEPedidoMinimo()
        {
            string clientes = semEscala(mobile.getEmitente().ToString());
            Assert.Contains("'08:00','14:00',150,", clientes);
            Assert.Contains("'08:30','14:30',80,", clientes);
            // An empty filter is expected to give the same clients as listing both ids, with an
            // empty entry between them.
            Assert.Equal(mobile.getEmitenteBasico("").ToString(), mobile.getEmitenteBasico("ID=6011,,6012").ToString());
            Assert.Equal("912:{1,6011,'Cliente 6011','CLI601','Rua 6011','Centro','01000000','Sao Paulo','SP'}\r\n", mobile.getEmitenteBasico("ID=6011").ToString());
        }

        [Fact]
        public void limiteDeCreditoComTituloAntecipadoEGrupo()
        {
            // 1200 de limite, título DP 300, pagamento antecipado AN 100 e pedido aberto 50
            string limites = semEscala(mobile.getLimiteCredito().ToString());
            // First client: limit 1000 + 200 = 1200, available 1200 − 300 + 100 − 50 = 950. Second
            // client: 2400 and 2150, twice the limit with the same 250 less.
            Assert.Contains("015:{1,6011,1200,950}", limites);
            Assert.Contains("015:{1,6012,2400,2150}", limites);

            // Clients of rep 602 combine identific and indCreCli in different ways. Each case has
            // its own expected limit below.
            BancoTeste.Insere("cavalo", "ldp_emitente", "codEmitente", 6021, "codRep", 602, "nomeAbrev", "T2", "cgc", "X", "identific", 1, "indCreCli", 2, "limCredito", 0m);
            BancoTeste.Insere("cavalo", "ldp_ext_emitente", "codEmitente", 6021, "inativoComercial", "0");
            BancoTeste.Insere("cavalo", "ldp_emitente", "codEmitente", 6022, "codRep", 602, "nomeAbrev", "T3", "cgc", "Y", "identific", 3, "indCreCli", 5, "limCredito", 0m);
            BancoTeste.Insere("cavalo", "ldp_ext_emitente", "codEmitente", 6022, "inativoComercial", "0");
            BancoTeste.Insere("cavalo", "ldp_emitente", "codEmitente", 6023, "codRep", 602, "nomeAbrev", "T4", "cgc", "Z", "identific", 1, "indCreCli", 1, "limCredito", 100m, "limAdicional", 0m);
            BancoTeste.Insere("cavalo", "ldp_ext_emitente", "codEmitente", 6023, "inativoComercial", "0");
            BancoTeste.Insere("cavalo", "ldp_titulo", "codEmitente", 6023, "codEsp", "AN", "vlSaldo", 40m);
            BancoTeste.Insere("cavalo", "ldp_emitente", "codEmitente", 6024, "codRep", 602, "nomeAbrev", "T5", "nomeMatriz", "T5", "cgc", "W", "identific", 1, "indCreCli", 1, "limCredito", 100.55m, "indAbrangeAval", 2);
            BancoTeste.Insere("cavalo", "ldp_ext_emitente", "codEmitente", 6024, "inativoComercial", "0");
            string outros = semEscala(new SflFrameMobile(602, 2, "cavalo").getLimiteCredito().ToString());
            // 6021 and 6022 are expected to carry these fixed values for both fields. 6023 keeps
            // 100 despite its AN title of 40, and 6024 keeps its 100.55.
            Assert.Contains("015:{2,6021,999999999.99,999999999.99}", outros);
            Assert.Contains("015:{2,6022,888888888.88,888888888.88}", outros);
            Assert.Contains("015:{2,6023,100,100}", outros);
            Assert.Contains("015:{2,6024,100.55,100.55}", outros);
        }

        [Fact]
        public void titulosHistoricoRoteiroEVisitas()
        {
            DateTime venc = DateTime.Today.AddDays(-10);
            // Issue date as dd/MM/yyyy, and due date in both formats.
            Assert.Equal("070:{1,601,6011,'DP','1','N601','1'," + DateTime.Today.AddDays(-40).ToString("dd/MM/yyyy") + "," + venc.ToString("yyyyMMdd") + "," + venc.ToString("dd/MM/yyyy") + ",300.00,300.00}\r\n", mobile.getTitulos().ToString());
            Assert.Equal("080:{1,601,6011,I601,30.00,10.00,5.00,31.50}\r\n", mobile.getHistoricoCliente().ToString());
            Assert.Equal("017:{1,6011," + hoje + "}\r\n", mobile.getVisitaRoteiro().ToString());
            Assert.Equal("801:{1,6011," + hoje + "}\r\n", mobile.getVisitaRoteiroFiltro("DI=01/01/2020|DF=31/12/2030|EMP=1").ToString());
            // A window that excludes today must return no records, not an empty line.
            Assert.Equal("", mobile.getVisitaRoteiroFiltro("DI=01/01/2020|DF=02/01/2020|EMP=1").ToString());
            Assert.Equal("800:{1,601,6011,'601','Fechado','datasul',0," + DateTime.Today.AddDays(-1).ToString("yyyyMMdd") + ",'',0,0}\r\n", mobile.getHistoricoVisitas("").ToString());
            Assert.Equal("", mobile.getHistoricoVisitas("DI=01/01/2020|DF=02/01/2020|EMP=1").ToString());
        }

        [Fact]
        public void pedidosItensDevolucoesEMetas()
        {
            string pedidos = semEscala(mobile.getPedido().ToString());
            // The first order is expected with an empty id and origin 'Datasul', and the second
            // with the 22-character TAB id and origin 'SFL'.
            Assert.Contains("701:{1,601,'','Datasul','','", pedidos);
            Assert.Contains(",6011,50,601,'NF601-1',50," + hoje + ",0}", pedidos);
            Assert.Contains("701:{1,602,'TAB601-012345678901234','SFL',", pedidos);
            // No invoice is linked to the second order, so its invoice value is 0 and the date is
            // 01/01/1900.
            Assert.Contains(",6011,70,602,'',0,01/01/1900,0}", pedidos);
            // 12.5 = 100 ÷ 8 ordered, and 12 = 96 ÷ 8 invoiced.
            Assert.Equal("702:{1,601,'I601',8,12.5,1,8,12}\r\n", semEscala(mobile.getItemPedido().ToString()));
            Assert.Equal("703:{601,'','I601',1.00,12.00," + hoje + ",'Avaria'}\r\n", mobile.getDevolucao().ToString());
            Assert.Equal("700:{1,601,6011,'I601',100.00,60.00,40.00,1000.00,600.00,400.00,60.00}\r\n", mobile.getAcompanhamentoMeta().ToString());
        }

        /// <summary>
        /// Os números dos registros sem os zeros à direita: a escala de uma coluna calculada é a que o servidor dá
        /// (1200 ou 1200.00), e o valor é o mesmo
        /// </summary>
        private static string semEscala(string registros)
        {
            // Only whole fields after '{' or ',' and before ',' or '}' change: "1200.00" gives
            // "1200", "12.50" gives "12.5", and "150" or "01/01/1900" stay the same.
            return Regex.Replace(registros, @"(?<=[{,])(-?\d+)(?:\.0+|(\.\d*?)0*)(?=[,}])", "$1$2");
        }
    }
}
