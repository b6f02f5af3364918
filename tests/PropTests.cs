/*
 * Checks the read methods of PropMethodsOutput for representative 801 against seeded test
 * databases. The constructor builds the scenario with Cenario.Cria and adds proposal, item, visit,
 * history, freight and objective rows through BancoTeste.Insere. A static flag guards the seeding
 * so that it runs once, even though xUnit builds a new instance for every test. Each test then
 * reads DataTables from the single PropMethodsOutput field and asserts specific columns. Some
 * tests insert further rows mid-test, and nothing in this class removes them afterwards.
 */
using System;
using System.Data;
using Daldeno.Business;
using Xunit;

namespace Daldeno.Tests
{
    /// <summary>
    /// Site de propostas (PropMethodsOutput) sobre o cenário do representante 801 em daldeno (e 801 sem dados em cavalo)
    /// </summary>
    public class PropTests
    {
        /// <summary>
        /// Static, so it outlives each per-test instance; once true, later constructors skip the
        /// seeding and reuse the rows already written.
        /// </summary>
        private static bool criado;
        private PropMethodsOutput prop = new PropMethodsOutput(801);
        /// <summary>
        /// Used both as the date stored in seeded rows and as the query date in the tests, so
        /// seeded data and queries fall on the same day.
        /// </summary>
        private DateTime hoje = DateTime.Today;

        public PropTests()
        {
            if (!criado)
            {
                Cenario.Cria("daldeno", 801);
                string banco = "daldeno";
                BancoTeste.Insere(banco, "prop_gerente", "userAd", "ger801", "nomeGerente", "Gerente");
                BancoTeste.Insere(banco, "prop_supervisor", "userAd", "sup801", "nomeSupervisor", "Supervisor");
                // sup801 is deliberately listed as a manager as well as a supervisor;
                // papelDoUsuarioEGestor expects type 1 and the name "Supervisor" for it, which
                // pins down which table nomeGestor reads first.
                BancoTeste.Insere(banco, "prop_gerente", "userAd", "sup801", "nomeGerente", "Gerente Tambem");
                // Two proposals for the same client on the same day, told apart by status 6 and 7;
                // later tests pick rows with Select("statusProposta=6") or 7.
                BancoTeste.Insere(banco, "prop_proposta", "idProposta", "P801A", "codRep", 801, "codEmitenteOrigem", 8011, "codEmitenteDestino", 8011, "dataProposta", hoje,
                    "dataValidade", hoje, "statusProposta", 6);
                BancoTeste.Insere(banco, "prop_proposta", "idProposta", "P801B", "codRep", 801, "codEmitenteOrigem", 8011, "codEmitenteDestino", 8011, "dataProposta", hoje,
                    "dataValidade", hoje, "statusProposta", 7);
                BancoTeste.Insere(banco, "prop_proposta_carac", "idProposta", "P801A", "percObjDaldeno", 10m, "percObjCavalo", 5m);
                // Sub-proposal value 300 is what tableIndicadoresDia totals for status 6, while
                // the item below (10 kg at 3) gives the 30 that tableRotaClientesAtendidos reports
                // as "valor proposta".
                BancoTeste.Insere(banco, "prop_sub_proposta", "idProposta", "P801A", "codEmpresa", banco, "vlSubProposta", 300m);
                BancoTeste.Insere(banco, "prop_item_sub_proposta", "idProposta", "P801A", "codEmpresa", banco, "itCodigo", "I801", "qtdCaixa", 2, "qtdKg", 10m, "precoUnitario", 3m);
                // Paused item with a validity two days ahead; tableItensPropostaPausa returns its
                // 4 kg, yet getPropostasEmPauseDia still returns no rows for today.
                BancoTeste.Insere(banco, "prop_item_sub_proposta_pause", "codRep", 801, "codEmitente", 8011, "itCodigo", "I801", "qtdKg", 4m, "dtValidade", hoje.AddDays(2));
                // Links proposal P801A to order 9001 in the other company database; both the route
                // and the proposal list are expected to show 9001 for it.
                BancoTeste.Insere("cavalo", "ldp_w_ped_venda", "nrPedidoPalm", "P801A", "nrPedidoEms", 9001);
                // Negative visit keyed by the id of proposal P801B; its reason code 801 comes back
                // as "Fechado" in the route and proposal lists.
                BancoTeste.Insere(banco, "sfl_edi_visita_negativa", "id", "P801B", "codRep", 801, "codEmitente", 8011, "data", hoje, "hora", "10:00", "codMotivoNaoVenda", 801, "obsAdicional", "sem verba");
                BancoTeste.Insere(banco, "prop_historico", "codRep", 801, "usuario", "rep801", "codEmitente", 8011, "acao", "abriu", "data", hoje.AddHours(9));
                // Multiplier 12 is what fatConvCx returns for I801; an item with no row here gets
                // 1.
                BancoTeste.Insere(banco, "ldp_ld_fat_conv_un", "itCodigo", "I801", "unPadrao", "kg", "unConv", "cx", "multiplicador", 12m);
                BancoTeste.Insere(banco, "prop_dados_item_objetivo_frete", "codEmpresa", banco, "codEmitente", 8011, "codEstabel", "801", "frete", 1.5m);
                // One logistics band from 0 to 100 with value 2, returned as "logistica" by
                // tableInfoLog and as percDescL by tableClienteInfoAdicional.
                BancoTeste.Insere(banco, "prop_dados_item_objetivo_logistica", "codEmpresa", banco, "codEmitente", 8011, "codEstabel", "801", "faixaInicial", 0m, "faixaFinal", 100m, "logistica", 2m);
                BancoTeste.Insere(banco, "prop_dados_indicador_mes", "empresa", banco, "codRep", 801, "periodo", Cenario.mes, "indicador", "Positivacao", "meta", 10m, "real", 7m);
                // Objective row with codEmitente 0 and only structure codes; getObjSubProposta
                // falls back to it (objIdeal 5) while the client has no objective of its own.
                BancoTeste.Insere(banco, "prop_sub_proposta_carac", "codRep", 801, "codEmitente", 0, "codEmpresa", banco, "periodo", Cenario.mes, "codCanal", 801, "codRegiao", 2, "codArea", 9,
                    "codSubCanal", 9, "codSetor", 9, "objIdeal", 5m, "objMinimo", 3m);
                // Price 32.05 is the value tableItem and tableItemPreco are expected to return for
                // the scenario client.
                BancoTeste.Insere(banco, "sp_prop_dados_item", "codRep", 801, "codEmitente", 8011, "codEstabel", "801", "nrTabPre", "T801", "itCodigo", "I801", "periodo", Cenario.mes,
                    "descItem", "Item 801", "precoVenda", 32.05m, "qtdHistorico", 30m);
                // Set only after every insert succeeds; if one throws, the flag stays false and
                // the next constructor runs the whole seeding again.
                criado = true;
            }
        }

        [Fact]
        public void papelDoUsuarioEGestor()
        {
            // Manager and supervisor both map to type 1, a plain representative to 3 and an
            // unknown user to 0.
            Assert.Equal(1, prop.retornaTipoUsuario("ger801", "daldeno"));
            Assert.Equal(1, prop.retornaTipoUsuario("sup801", "daldeno"));
            Assert.Equal(3, prop.retornaTipoUsuario("rep801", "daldeno"));
            Assert.Equal(0, prop.retornaTipoUsuario("ninguem", "daldeno"));
            Assert.Equal("Supervisor", prop.nomeGestor("sup801", "daldeno"));
            Assert.Equal("Gerente", prop.nomeGestor("ger801", "daldeno"));
            // An unknown user gets an empty string rather than null.
            Assert.Equal("", prop.nomeGestor("ninguem", "daldeno"));
        }

        [Fact]
        public void dadosDoRepresentante()
        {
            Assert.Single(prop.tableListaVendedores(hoje, "daldeno").Select("codRep=801"));
            Assert.True(prop.eRepresentante(801, "daldeno"));
            Assert.False(prop.eRepresentante(8999, "daldeno"));
            Assert.Equal("rep801@x.com", prop.emailVendedor(801, "daldeno"));
            Assert.Equal("Rep 801", prop.nomeVendedor(801, "daldeno"));
            Assert.Equal("1133334444", prop.telefoneVendedor(801, "daldeno"));
            Assert.Equal("N", prop.vendedorNaoValidaMeta(801, "daldeno"));
            Assert.Equal("N", prop.vendedorValidaMetaPorCanal(801, "daldeno"));
            // An item with no conversion row falls back to a factor of 1.
            Assert.Equal(12m, prop.fatConvCx("I801", "daldeno"));
            Assert.Equal(1m, prop.fatConvCx("SEM", "daldeno"));
        }

        [Fact]
        public void dadosDoCliente()
        {
            DataTable basico = prop.tableClienteBasico(0, "daldeno");
            // Code 0 asks for all of the representative's clients; the scenario provides two, the
            // first with a last order today and visit day "Segunda".
            Assert.Equal(2, basico.Rows.Count);
            Assert.Equal(hoje, basico.Rows[0]["ultPedido"]);
            Assert.Equal("Segunda", basico.Rows[0]["dia"]);
            // Client 8013 has an empty cgc; the count for code 0 is expected to stay at 2, yet
            // asking for 8013 by code still returns it.
            BancoTeste.Insere("daldeno", "ldp_emitente", "codEmitente", 8013, "codRep", 801, "cgc", "", "identific", 1, "indCreCli", 1);
            BancoTeste.Insere("daldeno", "ldp_ext_emitente", "codEmitente", 8013, "inativoComercial", "0");
            Assert.Equal(2, prop.tableClienteBasico(0, "daldeno").Rows.Count);
            Assert.Single(prop.tableClienteBasico(8013, "daldeno").Rows);

            DataRow info = prop.tableClienteInfoAdicional(8011, "daldeno").Rows[0];
            Assert.Equal("3", info["formapag"]);
            // Freight 1.5 comes from prop_dados_item_objetivo_frete seeded in the constructor.
            Assert.Equal(1.5m, Convert.ToDecimal(info["frete"]));
            Assert.Equal(2m, Convert.ToDecimal(info["percDescL"]));
            Assert.Equal("801", prop.tableInfoFrete("daldeno", 8011, "daldeno").Rows[0]["codEstabel"]);
            Assert.Equal(2m, prop.tableInfoLog("daldeno", 8011, "daldeno").Rows[0]["logistica"]);
            Assert.Equal("Contato", prop.tableContatos(8011, "daldeno").Rows[0]["nome"]);
            Assert.Equal("PADRAO", prop.tableEnderecoEntrega(8011, "daldeno").Rows[0]["codEntrega"]);
            Assert.Equal("Estab 801", prop.tableEstabelec(8011, "daldeno").Rows[0]["nome"]);
            Assert.Equal("T801", prop.tableTabPreCliente(8011, "daldeno").Rows[0]["nrTabPre"]);
            Assert.Equal(9.9m, prop.tablePrecoPromo(8011, "daldeno").Rows[0]["precoPromocao"]);
            Assert.Single(prop.tableMotivoVisitaNegativa("daldeno").Select("codMotivo=801"));
        }

        [Fact]
        public void resumoFinanceiroNasDuasEmpresas()
        {
            // One row per company, daldeno first and cavalo second, even though 801 has no data in
            // cavalo.
            DataTable f = prop.tableClienteInfoAdicionalFinanc(8011);
            Assert.Equal(2, f.Rows.Count);
            DataRow d = f.Rows[0], c = f.Rows[1];
            Assert.Equal("daldeno", d["empresa"]);
            // Available 950 is the total 1200 less the 250 used.
            Assert.Equal(950m, d["limiteDisponivel"]);
            Assert.Equal(250m, d["limiteUtilizado"]);
            Assert.Equal(1200m, d["limiteTotal"]);
            Assert.Equal(300m, d["titulosEmAtraso"]);
            Assert.Equal(0m, d["titulosAVencer"]);
            Assert.Equal(2m, d["descontoFinan"]);
            Assert.Equal(1.5m, d["descontoAdd"]);
            // Total discount 3.5 is the financial 2 plus the additional 1.5.
            Assert.Equal(3.5m, d["descontoTotal"]);
            Assert.Equal("30 dias", d["condPagto"]);
            Assert.Equal(150m, d["pedidoMinimo"]);
            // The cavalo row carries zeros in every numeric column and an empty condPagto instead
            // of being left out.
            Assert.Equal(new object[] { "cavalo", 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, "", 0m }, c.ItemArray);

            DataTable credito = prop.tableCredito(0, "daldeno");
            Assert.Equal(950m, credito.Select("codEmitente=8011")[0]["limiteDisponivel"]);
            Assert.Equal(2400m, credito.Select("codEmitente=8012")[0]["limiteCredito"]);
            // Grupo com limite em centavos e limite adicional nulo
            BancoTeste.Insere("cavalo", "ldp_emitente", "codEmitente", 8021, "codRep", 802, "nomeAbrev", "G802", "nomeMatriz", "G802", "cgc", "X", "identific", 1, "indCreCli", 1, "limCredito", 100.55m, "indAbrangeAval", 2);
            BancoTeste.Insere("cavalo", "ldp_ext_emitente", "codEmitente", 8021, "inativoComercial", "0");
            // A separate PropMethodsOutput for 802 is needed because the representative code is
            // fixed in the constructor; 100.55 shows the cents are kept and the null additional
            // limit adds nothing.
            Assert.Equal(100.55m, new PropMethodsOutput(802).tableCredito(0, "cavalo").Rows[0]["limiteDisponivel"]);
            Assert.Single(prop.tableTitulos(8011, "daldeno").Rows);
        }

        [Fact]
        public void rotasHistoricoEVisitas()
        {
            DataTable atendidos = prop.tableRotaClientesAtendidos("daldeno", hoje);
            // Order 9001 comes from the link seeded in cavalo, read back while querying daldeno.
            Assert.Equal(9001, Convert.ToInt32(atendidos.Select("statusProposta=6")[0]["pedidoC"]));
            Assert.Equal("Fechado", atendidos.Select("statusProposta=7")[0]["motVisNeg"]);
            // 30 matches qtdKg 10 times precoUnitario 3, not vlSubProposta 300.
            Assert.Equal(30m, Convert.ToDecimal(atendidos.Select("statusProposta=6")[0]["valor proposta"]));
            Assert.Single(prop.tableRotaClientes("daldeno", hoje).Rows);
            Assert.Single(prop.tableRoteiro(hoje, hoje, "daldeno").Rows);
            Assert.Equal(4m, prop.tableItensPropostaPausa("daldeno").Rows[0]["qtdKg"]);
            Assert.Equal("abriu", prop.tableHistorico(801, hoje, "daldeno").Rows[0]["acao"]);

            DataTable visitas = prop.tableHistoricoVisitas(8011, hoje, "daldeno");
            // One row is the "sem verba" visit seeded in the constructor and the other, "datasul",
            // comes from the scenario.
            Assert.Equal(2, visitas.Rows.Count);
            Assert.Equal("sem verba", visitas.Rows[0]["obsAdicional"]);
            Assert.Equal("datasul", visitas.Rows[1]["obsAdicional"]);
            BancoTeste.Insere("daldeno", "ldp_ld_mov_visita_negativa", "codRep", 801, "codEmitente", 8011, "codMotivo", 801, "dataReceb", hoje, "observacao", "repetida");
            // A same-day record for the same client and reason is added, and the count is expected
            // to stay at 2.
            Assert.Equal(2, prop.tableHistoricoVisitas(8011, hoje, "daldeno").Rows.Count);
        }

        [Fact]
        public void pedidosItensEIndicadores()
        {
            Assert.Equal(2, prop.tablePedido(8011, hoje, "daldeno").Rows.Count);
            Assert.Equal(12.5, Convert.ToDouble(prop.tableItemPedido(8011, hoje, "daldeno").Rows[0]["precoImplant"]));
            Assert.Equal(32.05m, prop.tableItem(8011, "801", "T801", "", Cenario.mes, false, false, "", "", false, "daldeno").Rows[0]["precoVenda"]);
            Assert.Equal(32.05m, prop.tableItemPreco("daldeno").Rows[0]["precoVenda"]);
            Assert.Equal(100m, prop.tableItemDisp(Cenario.mes, 8011, "", "daldeno").Rows[0]["disponibilidade"]);
            Assert.Equal(31.5m, prop.tableItemHis(8011, "daldeno").Rows[0]["ultPreco"]);
            Assert.Single(prop.tableItemDescricao("daldeno").Select("itCodigo='I801'"));
            Assert.Equal(7m, prop.tableIndicadores(Cenario.mes, "daldeno", "daldeno").Rows[0]["real"]);
            // The total for status 6 equals vlSubProposta 300 of P801A.
            Assert.Equal(300m, Convert.ToDecimal(prop.tableIndicadoresDia(hoje, "daldeno").Select("statusProposta=6")[0]["total"]));
        }

        [Fact]
        public void propostas()
        {
            DataTable lista = prop.tableListaPropostaPorEmitente(8011, hoje, "daldeno");
            // P801B (status 7) is expected first and shows its negative-visit reason; P801A second
            // shows its order 9001.
            Assert.Equal("P801B", lista.Rows[0]["proposta"]);
            Assert.Equal("Fechado", lista.Rows[0]["codNegativa"]);
            Assert.Equal(9001, Convert.ToInt32(lista.Rows[1]["pedidoCavalo"]));
            Assert.Equal(0, prop.getPropostasEmPauseDia(hoje, "daldeno").Rows.Count);
            Assert.Equal(6, prop.getProposta("P801A", "daldeno").Rows[0]["statusProposta"]);
            Assert.Equal(300m, prop.getSubProposta("P801A", "daldeno").Rows[0]["vlSubProposta"]);
            Assert.Equal("I801", prop.getItemSubProposta("P801A", "daldeno").Rows[0]["itCodigo"]);
            // Both seeded proposals fall on today, so both are returned.
            Assert.Equal(2, prop.getPropostaPorDiaStatus(hoje, "daldeno").Rows.Count);

            // Sem objetivo do cliente, vale o da estrutura até a região; sem nenhum, 0
            Assert.Equal(5m, Convert.ToDecimal(prop.getObjSubProposta(8011, "daldeno", "daldeno").Rows[0]["objideal"]));
            // A client-specific objective (ideal 8, minimum 6) now takes precedence over the
            // structural one.
            BancoTeste.Insere("daldeno", "prop_sub_proposta_carac", "codRep", 801, "codEmitente", 8011, "codEmpresa", "daldeno", "periodo", Cenario.mes, "objIdeal", 8m, "objMinimo", 6m);
            Assert.Equal(6m, Convert.ToDecimal(prop.getObjSubProposta(8011, "daldeno", "daldeno").Rows[0]["objminimo"]));
            // The cavalo database has no objective row at all, so the result is 0.
            Assert.Equal(0m, Convert.ToDecimal(prop.getObjSubProposta(8011, "daldeno", "cavalo").Rows[0]["objideal"]));
        }
    }
}
