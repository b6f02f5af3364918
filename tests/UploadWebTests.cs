/*
 * Sends tablet uploads through SflFrameMobile using records from Registros, then reads the results
 * back through its get methods, through direct SQL with BancoTeste.Executa, and through
 * SflFrameWeb. Most tests first call Cenario.Cria for their own representative code, so each works
 * on its own rows. The checks cover the exact text lines returned to the tablet, which company
 * database received the rows, and the derived figures the web front returns, such as credit
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Daldeno.Business;
using Xunit;

namespace Daldeno.Tests
{
    /// <summary>
    /// Uploads do tablet (SflFrameMobile set*) e a frente web (SflFrameWeb) contra o stand-in
    /// </summary>
    public class UploadWebTests
    {
        /// <summary>
        /// Kept as text in dd/MM/yyyy because the uploaded records and GPS payloads carry dates as
        /// strings.
        /// </summary>
        private string hoje = DateTime.Today.ToString("dd/MM/yyyy");

        public UploadWebTests()
        {
            // Runs before every test, because xUnit builds a new instance for each one.
            BancoTeste.Inicia();
        }

        [Fact]
        public void visitaNegativaGravadaNoBancoDaEmpresaEVoltaNoHistorico()
        {
            Cenario.Cria("cavalo", 711);
            SflFrameMobile mobile = new SflFrameMobile(711, 2, "cavalo");
            // The acknowledgement 901 echoes the id padded to 22 characters, as it was sent in the
            // record.
            Assert.Equal("901:{'VIS-711               '}\r\n", mobile.setVisitaNegativa(Registros.Visita(hoje, 7111, 711, "fechado", 2, "VIS-711", "-23.5", "-46.6"), 711).ToString());
            Assert.Equal(1, BancoTeste.Executa("cavalo", "SELECT * FROM sfl_edi_visita_negativa WHERE id=@p0", "id", "VIS-711").Rows.Count);
            // The frame was built for cavalo, so the visit must land there and not in daldeno.
            Assert.Equal(0, BancoTeste.Executa("daldeno", "SELECT * FROM sfl_edi_visita_negativa WHERE id=@p0", "id", "VIS-711").Rows.Count);
            Assert.Contains("800:{2,711,7111,'711','Fechado','fechado", mobile.getHistoricoVisitas("EMP=2").ToString());
            Assert.Contains(",0," + DateTime.Today.ToString("yyyyMMdd") + ",'10:15',-23.5,-46.6}", mobile.getHistoricoVisitas("EMP=2").ToString());
            // A record too short to hold its fields is expected to throw rather than be stored.
            Assert.ThrowsAny<Exception>(() => mobile.setVisitaNegativa("20xx", 711));
        }

        [Fact]
        public void pedidoValidadoGravadoOuRecusado()
        {
            Cenario.Cria("daldeno", 712);
            SflFrameMobile mobile = new SflFrameMobile(712, 1, "daldeno");
            List<string> itens = new List<string> { Registros.Item("PED-712", 1, "I712", 2, "30", "3", "90") };

            // With the validate-only flag set, two response lines come back and nothing is written
            // to sfl_edi_pedido.
            List<string> soValida = mobile.setPedido(Registros.Pedido("PED-712", 7121, "712", hoje, "90", "obs", 1, "", ""), itens, "", 712, true);
            Assert.Equal(2, soValida.Count);
            Assert.Equal(0, BancoTeste.Executa("daldeno", "SELECT * FROM sfl_edi_pedido WHERE codRep=712").Rows.Count);

            List<string> ok = mobile.setPedido(Registros.Pedido("PED-712", 7121, "712", hoje, "90", "obs", 1, "", ""), itens, "", 712, false);
            // Status 'C' with 70 after asking for 30 kg, while the 130 kg order below gets 'E'
            // with 100.
            Assert.Equal("900:{'PED-712               ','1','I712  ','Pré validação de meta estoque ok','C',70}\r\n", ok[0]);
            Assert.Equal("901:{'PED-712               '}\r\n", ok[1]);
            Assert.Equal(1, BancoTeste.Executa("daldeno", "SELECT * FROM sfl_edi_item_pedido WHERE idPedido=@p0", "id", "PED-712").Rows.Count);
            // No manager is set up for representative 712, so the code is 0.
            Assert.Equal(0, new SflMethods(712, "daldeno").getCodigoGerente());

            List<string> falta = mobile.setPedido(Registros.Pedido("PED-713", 7121, "712", hoje, "90", "obs", 1, "", ""),
                new List<string> { Registros.Item("PED-713", 1, "I712", 2, "130", "3", "90") }, "", 712, false);
            // When an item fails, only the 900 line comes back, with no 901 acknowledgement.
            Assert.Equal(new List<string> { "900:{'PED-713               ','1','I712  ','Item indisponível em estoque/meta','E',100}\r\n" }, falta);
            // The rejected order leaves the earlier saved order as the only row.
            Assert.Equal(1, BancoTeste.Executa("daldeno", "SELECT * FROM sfl_edi_pedido WHERE codRep=712").Rows.Count);

            // O pedido gravado volta como visita positiva
            Assert.Contains("800:{1,712,7121,'999','','',90.00," + DateTime.Today.ToString("yyyyMMdd") + ",'09:30',0,0}", mobile.getHistoricoVisitas("").ToString());
        }

        [Fact]
        public void metaEstoqueDesligadaPeloRepresentanteOuPeloItem()
        {
            Cenario.Cria("daldeno", 713);
            SflFrameMobile mobile = new SflFrameMobile(713, 1, "daldeno");
            // Validation is on by default for the representative and the item.
            Assert.True(mobile.validaMetaEstoque(713, "I713", DateTime.Today, "daldeno"));
            BancoTeste.Insere("daldeno", "ldp_ld_item_nao_trava_meta", "itCodigo", "I713", "dtValidade", DateTime.Today);
            // An exemption for the item, valid today, turns validation off for that item.
            Assert.False(mobile.validaMetaEstoque(713, "I713", DateTime.Today, "daldeno"));
            // Two months later the exemption no longer applies.
            Assert.True(mobile.validaMetaEstoque(713, "I713", DateTime.Today.AddMonths(2), "daldeno"));
            BancoTeste.Executa("daldeno", "UPDATE ldp_ld_ext_repres SET naoValidaMeta='S' WHERE codRep=713");
            // The representative flag naoValidaMeta='S' turns validation off for any item, even
            // one with no exemption.
            Assert.False(mobile.validaMetaEstoque(713, "OUTRO", DateTime.Today, "daldeno"));
            // Sem a validação o item passa mesmo sem disponibilidade
            List<string> r = mobile.setPedido(Registros.Pedido("PED-714", 7131, "713", hoje, "90", "obs", 1, "", ""),
                new List<string> { Registros.Item("PED-714", 1, "I713", 2, "500", "3", "90") }, "", 713, false);
            Assert.Equal("901:{'PED-714               '}\r\n", r[1]);
        }

        [Fact]
        public void gpsGravadoVoltaPeloGetGpsELogGravado()
        {
            SflFrameMobile mobile = new SflFrameMobile(714, 1, "daldeno");
            // Each reading lists longitude before latitude (-46.6 then -23.5), while the 910
            // output lists latitude first.
            mobile.setGps("Coordenadas={-46.6_-23.5_30_gps_" + hoje + "_10:15:00}{-46.7_-23.6_80_net_" + hoje + "_11:00:00}");
            mobile.setGps("Eventos={'app'_'abriu'_" + hoje + "_09:00:00}");
            string linha = "910:{714," + hoje + ",'10:15:00',-23.50000000,-46.60000000,30.00}\r\n";
            // With PR=50 only the reading whose third value is 30 comes back; the one with 80 is
            // left out.
            Assert.Equal("\r\n" + linha, mobile.getGps("910|DI=" + hoje + "|DF=" + hoje + "|PR=50|").ToString());
            Assert.Equal("\r\n" + linha + "910:{714," + hoje + ",'11:00:00',-23.60000000,-46.70000000,80.00}\r\n", mobile.getGps("910").ToString());
            Assert.Equal("\r\n911:{714," + hoje + ",'09:00:00','app','abriu'}\r\n", mobile.getGps("911|DI=" + hoje + "|DF=" + hoje + "|").ToString());
            // A date range with no events still yields the leading line break.
            Assert.Equal("\r\n", mobile.getGps("911|DI=01/01/2020|DF=02/01/2020|").ToString());

            mobile.setLog(714, "pedido", "registro");
            Assert.Equal("registro", BancoTeste.Executa("daldeno", "SELECT registro FROM sfl_log_pedido WHERE codRep=714").Rows[0][0]);
        }

        [Fact]
        public void listasDaWeb()
        {
            Cenario.Cria("daldeno", 715);
            SflFrameWeb web = new SflFrameWeb(715, 7151, "daldeno");
            Assert.Equal(32.05m, web.getPreco().Rows[0]["precoVenda"]);
            Assert.Equal("T715", web.getTabPreCliente().Rows[0]["nrTabPre"]);
            // A row for the following month must not show up: getAcompMeta is expected to keep a
            // single row with the current month's 60.
            BancoTeste.Insere("daldeno", "sp_sfl_acomp_meta", "codRep", 715, "periodo", Cenario.mes.AddMonths(1), "realKg", 1m);
            Assert.Equal(60m, web.getAcompMeta().Rows[0]["realKg"]);
            Assert.Single(web.getAcompMeta().Rows);
            Assert.Equal("N715", web.getTitulos().Rows[0]["nrdocto"]);
            Assert.Equal("Contato", web.getContEmit().Rows[0]["nome"]);
            Assert.Equal(31.5m, web.getHistoricoCliente().Rows[0]["ultPreco"]);
            Assert.Equal(9.9m, web.getPrecoPromo().Rows[0]["precoPromocao"]);
            Assert.Equal("Cliente 7151", web.getEmitente().Rows[0]["nomeEmit"]);
            Assert.Equal(100m, web.getDisponibilidade().Rows[0]["disponibilidade"]);
            DataTable pedidos = web.getPedido();
            Assert.Equal("NF715-1", pedidos.Rows[0]["nrNotaFis"]);
            Assert.Equal(new DateTime(1900, 1, 1), pedidos.Rows[1]["dtEmisNota"]);
            Assert.Equal(12.5, Convert.ToDouble(web.getItemPedido().Rows[0]["precoImplant"]));
            Assert.Equal("PADRAO", web.getLocEntr().Rows[0]["codEntrega"]);
            Assert.Equal(2, web.getClientesEndereco().Rows.Count);
            Assert.Equal("Santos", web.getClientesEnderecoEntr().Rows[0]["cidade"]);
            Assert.Equal("Setor", web.getEstruturaCliente().Rows[0][4]);
            Assert.Single(web.getRoteiro(DateTime.Today, DateTime.Today).Rows);
            Assert.Single(web.getItemDescricao().Select("itCodigo='I715'"));
        }

        [Fact]
        public void historicoDeVisitasDaWebJuntaNegativasEPedidos()
        {
            Cenario.Cria("daldeno", 716);
            SflFrameMobile mobile = new SflFrameMobile(716, 1, "daldeno");
            // The visit is dated two days back, so it sorts after today's order in the web
            // history.
            mobile.setVisitaNegativa(Registros.Visita(DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy"), 7161, 716, "fechado", 1, "VIS-716", "", ""), 716);
            mobile.setPedido(Registros.Pedido("PED-716", 7161, "716", hoje, "1234.5", "", 1, "", ""),
                new List<string> { Registros.Item("PED-716", 1, "I716", 1, "10", "3", "30") }, "", 716, false);

            DataTable h = new SflFrameWeb(716, 7161, "daldeno").getHistoricoVisitas();
            Assert.Equal(2, h.Rows.Count);
            Assert.Equal(999, h.Rows[0]["codMotivoNaoVenda"]);
            // The order total appears in obsAdicional formatted with the current culture, and 999
            // marks the row as an order.
            Assert.Equal((1234.5m).ToString("N"), h.Rows[0]["obsAdicional"]);
            Assert.Equal("Fechado", h.Rows[1]["descricao"]);
        }

        [Fact]
        public void pedidoMinimoELimiteDeCredito()
        {
            Cenario.Cria("daldeno", 717);
            DataTable t = new SflFrameWeb(717, 7171, "daldeno").getPedidoMinimoELimiteCredito();
            // 7171: aprovado 150, limite 1200 menos título 300, mais o antecipado 100, menos o pedido 50
            Assert.Equal(new object[] { 7171, 150m, 1200m, 950m }, t.Rows[0].ItemArray);
            // 7172: grupo (tipoAvaliacao 2) soma os limites da matriz; pedido mínimo pela regra do canal
            Assert.Equal(new object[] { 7172, 80m, 2400m, 2150m }, t.Rows[1].ItemArray);
            // Limites do grupo com centavos e um nulo
            BancoTeste.Executa("daldeno", "UPDATE ldp_emitente SET limCredito=1000.55, limAdicional=NULL WHERE codEmitente=7172");
            Assert.Equal(new object[] { 7172, 80m, 2200.55m, 1950.55m }, new SflFrameWeb(717, 7171, "daldeno").getPedidoMinimoELimiteCredito().Rows[1].ItemArray);

            BancoTeste.Executa("daldeno", "UPDATE ldp_titulo SET vlSaldo=2000 WHERE codEmitente=7171 AND codEsp='AN'");
            // The advance rises to 2000: 1200 − 300 + 2000 − 50 would give 2850, yet the expected
            // available is 1200, never above the total limit.
            BancoTeste.Executa("daldeno", "UPDATE ldp_emitente SET indCreCli=3 WHERE codEmitente=7172");
            t = new SflFrameWeb(717, 7171, "daldeno").getPedidoMinimoELimiteCredito();
            Assert.Equal(1200m, t.Rows[0]["limiteDisponivel"]);
            // With indCreCli 3 the client is expected to show zero total and available credit,
            // while its minimum order stays 80.
            Assert.Equal(new object[] { 7172, 80m, 0m, 0m }, t.Rows[1].ItemArray);
        }
    }
}
