/*
 * Builds one representative's complete data set in the given database through BancoTeste.Insere,
 * so the download tests have rows for every record they read. Most keys are derived from codRep,
 * so several scenarios can share a database. The exceptions are the two fixed sales channels and
 * the values the levels of the sales hierarchy hold below the channel. The rows link to each other
 * through the shared codes: rep, establishment, clients, payment condition, price table, item,
 * order number and order code. Many literal values are chosen so that the expected records in
 * MobileDownloadTests can be worked out from them.
 */
using System;

namespace Daldeno.Tests
{
    /// <summary>
    /// Um representante com os seus clientes e dados de venda num banco, com códigos próprios (rep codRep, clientes codRep*10+1 e codRep*10+2)
    /// </summary>
    public static class Cenario
    {
        /// <summary>
        /// Both dates are taken once, when the class is first used, so every row of every scenario
        /// in a run shares the same today and first day of the month.
        /// </summary>
        public static readonly DateTime hoje = DateTime.Today;
        /// <summary>
        /// First day of the current month, e.g. today 17/03/2026 gives 01/03/2026. It starts price
        /// validity and is the period of the availability and goal rows.
        /// </summary>
        public static readonly DateTime mes = new DateTime(hoje.Year, hoje.Month, 1);

        public static void Cria(string banco, int codRep)
        {
            // Client codes for codRep 601 are 6011 and 6012.
            int c1 = codRep * 10 + 1, c2 = codRep * 10 + 2;
            // estab keeps only the last three digits as text: 601 gives "601", and 1601 would also
            // give "601". For 601 the other values are abrev "CLI601", tab "T601" and item "I601".
            string abrev = "CLI" + codRep, estab = (codRep % 1000).ToString(), tab = "T" + codRep, item = "I" + codRep;
            // eMail holds two addresses separated by a semicolon.
            BancoTeste.Insere(banco, "ldp_repres", "codRep", codRep, "nome", "Rep " + codRep, "situacao", 1, "eMail", "rep" + codRep + "@x.com;b@x.com", "telefone1", "1133334444", "estado", "SP", "comisDireta", 2.5m);
            // userAd "rep601" is the third field the vendor record 003 is expected to carry.
            BancoTeste.Insere(banco, "ldp_ld_ext_repres", "codRep", codRep, "userAd", "rep" + codRep, "vendedorExterno", "S", "naoValidaMeta", "N");
            BancoTeste.Insere(banco, "ldp_estabelecimento", "codEstabel", estab, "nome", "Estab " + codRep);
            BancoTeste.Insere(banco, "ldp_ld_ext_repres_estab", "codRep", codRep, "codEstabel", estab, "padrao", "X");
            // Both clients share nomeMatriz abrev but differ in nomeAbrev (CLI601 and CLI601F),
            // indAbrangeAval (1 and 2) and delivery hours, so each case is exercised once.
            foreach (int c in new int[] { c1, c2 })
            {
                // limCredito 1000 plus limAdicional 200 is the 1200 expected as the first client's
                // limit. codCondPag is codRep, so it points at the ldp_cond_pagto row below.
                BancoTeste.Insere(banco, "ldp_emitente", "codEmitente", c, "codRep", codRep, "nomeEmit", "Cliente " + c, "nomeAbrev", c == c1 ? abrev : abrev + "F", "nomeMatriz", abrev,
                    "cgc", "CNPJ" + c, "insEstadual", "IE", "identific", 1, "indCreCli", 1, "limCredito", 1000m, "limAdicional", 200m, "indAbrangeAval", c == c1 ? 1 : 2,
                    "endereco", "Rua " + c, "enderecoText", "", "bairro", "Centro", "cep", "01000000", "cidade", "Sao Paulo", "estado", "SP", "nomeMicReg", "Capital",
                    "modalidadeAp", "8", "codCondPag", codRep, "crescimento", 0.5m, "endCobranca", 0, "enderecoCob", "Rua Cob", "bairroCob", "B", "cepCob", "02000000", "cidadeCob", "Osasco", "estadoCob", "SP");
                // Hours are written loosely ("8", "14:3"), and the tests expect them as
                // '08:00','14:00' and '08:30','14:30'. The codes from channel down to sector
                // (codRep, 2, 3, 4, 5) match the metas_* rows below.
                BancoTeste.Insere(banco, "ldp_ext_emitente", "codEmitente", c, "codCanal", codRep, "codRegiao", 2, "codArea", 3, "codSubCanal", 4, "codSetor", 5, "inativoComercial", "0",
                    "percDesc", 1m, "percVidaUtil", 60m, "horaEnt1", c == c1 ? "8" : "8:30", "horaEnt2", c == c1 ? "14" : "14:3", "horaAtendimento", "8 as 18");
            }
            // Only the first client gets a contact, so record 012 is expected once.
            BancoTeste.Insere(banco, "ldp_cont_emit", "codEmitente", c1, "nome", "Contato", "area", "Compras", "cargo", "Gerente", "telefone", "1155556666", "ramalFax", "1", "eMail", "c@x.com");
            // Delivery place is keyed by nomeAbrev, which matches only the first client.
            BancoTeste.Insere(banco, "ldp_loc_entr", "nomeAbrev", abrev, "codEntrega", "PADRAO", "endereco", "Rua Entrega", "enderecoText", "", "bairro", "Bairro", "cep", "03000000", "cidade", "Santos", "estado", "SP");
            BancoTeste.Insere(banco, "ldp_cond_pagto", "codCondPag", codRep, "descricao", "30 dias");
            BancoTeste.Insere(banco, "metas_canais", "codCanal", codRep, "descricao", "Canal " + codRep);
            // Each hierarchy level repeats every parent key, from channel down to sector.
            BancoTeste.Insere(banco, "metas_regioes", "codCanal", codRep, "codRegiao", 2, "descricao", "Regiao");
            BancoTeste.Insere(banco, "metas_areas", "codCanal", codRep, "codRegiao", 2, "codArea", 3, "descricao", "Area");
            BancoTeste.Insere(banco, "metas_sub_canais", "codCanal", codRep, "codRegiao", 2, "codArea", 3, "codSubCanal", 4, "descricao", "SubCanal");
            BancoTeste.Insere(banco, "metas_setores", "codCanal", codRep, "codRegiao", 2, "codArea", 3, "codSubCanal", 4, "codSetor", 5, "descricao", "Setor");
            // The route row points to the day and periodicity rows inserted next through the
            // shared codRep codes.
            BancoTeste.Insere(banco, "ldp_ld_visita_emitente", "codEmitente", c1, "codDia", codRep, "codPeriodicidade", codRep);
            BancoTeste.Insere(banco, "ldp_ld_dia_atendimento", "codDia", codRep, "descDia", "Segunda");
            BancoTeste.Insere(banco, "ldp_ld_periodicidade", "codPeriodicidade", codRep, "descPeriodicidade", "Semanal");
            BancoTeste.Insere(banco, "ldp_ld_perc_desc_cliente", "codEmitente", c1, "percDesc", 2m);
            BancoTeste.Insere(banco, "sfl_emitente_status", "codEmitente", c1, "situacao", "Ativo", "status", "OK");
            BancoTeste.Insere(banco, "ldp_ld_ext_emit_it_promo", "codEstabel", estab, "codEmitente", c1, "itCodigo", item, "precoPromocao", 9.9m, "dtFimValid", hoje.AddDays(10));
            // An approved minimum of 150, still valid, is what the first client is expected to
            // get. The second client is expected to get the 80 of the next row, which sets region,
            // subchannel and sector to 0.
            BancoTeste.Insere(banco, "ldp_ld_pedido_min_aprov", "codEmitente", c1, "valorLiberado", 150m, "dtValidade", hoje.AddDays(10));
            BancoTeste.Insere(banco, "ldp_ld_pedido_minimo", "codCanal", codRep, "codRegiao", 0, "codArea", 3, "codSubCanal", 0, "codSetor", 0, "vlPedidoMinimo", 80m);
            // An overdue DP title of 300, issued 40 days ago and due 10 days ago.
            BancoTeste.Insere(banco, "ldp_titulo", "codEstabel", estab, "codEmitente", c1, "codEsp", "DP", "serie", "1", "nrdocto", "N" + codRep, "parcela", "1", "dtEmissao", hoje.AddDays(-40),
                "dtVencimen", hoje.AddDays(-10), "vlOriginal", 300m, "vlSaldo", 300m, "estornado", "N");
            // An AN title of 100 due today. With the 300 above and the open order of 50, the limit
            // test expects 1200 − 300 + 100 − 50 = 950.
            BancoTeste.Insere(banco, "ldp_titulo", "codEstabel", estab, "codEmitente", c1, "codEsp", "AN", "serie", "1", "nrdocto", "A" + codRep, "parcela", "1", "dtEmissao", hoje,
                "dtVencimen", hoje, "vlOriginal", 100m, "vlSaldo", 100m, "estornado", "N");
            // First order: number codRep, code "PC"+codRep, total 50, situation 1. The invoice and
            // its items below join to it by nrPedcli.
            BancoTeste.Insere(banco, "ldp_ped_venda", "nrPedido", codRep, "nrPedcli", "PC" + codRep, "codEmitente", c1, "nomeAbrev", abrev, "vlTotPed", 50m, "codSitPed", 1, "completo", "y",
                "observacoes", "obs", "dtEmissao", hoje);
            BancoTeste.Insere(banco, "ldp_ped_item", "nrPedcli", "PC" + codRep, "itCodigo", item, "qtPedida", 8m, "vlTotIt", 100m, "codSitItem", 1);
            BancoTeste.Insere(banco, "ldp_ld_tab_pre_cliente", "nomeAbrev", abrev, "codEstabel", estab, "nrTabPre", tab);
            // Price table valid from the month start to 30 days ahead with discount 3. Together
            // with varMaxPreco 5 in the next row, it gives the 5.00,3.00 expected in record 320.
            BancoTeste.Insere(banco, "ldp_tb_preco", "nrTabPre", tab, "desconto", 3m, "dtIniVal", mes, "dtFimVal", hoje.AddDays(30));
            BancoTeste.Insere(banco, "ldp_ld_ext_tb_preco", "nrTabPre", tab, "varMaxPreco", 5m);
            // codEmpresa takes the database name.
            BancoTeste.Insere(banco, "prop_dados_item_preco", "codEmpresa", banco, "nrTabPre", tab, "itCodigo", item, "precoVenda", 32.05m, "dtIniVal", mes);
            BancoTeste.Insere(banco, "ldp_item", "itCodigo", item, "descItem", "Item " + codRep);
            // Availability 100 and goal balance 40 are the values expected in record 230.
            BancoTeste.Insere(banco, "sp_sfl_item_disponibilidade", "codRep", codRep, "periodo", mes, "codEstabel", estab, "itCodigo", item, "disponibilidade", 100m, "saldoMeta", 40m);
            BancoTeste.Insere(banco, "sfl_historico_cliente", "codRep", codRep, "codEstabel", estab, "codEmitente", c1, "itCodigo", item, "qtdTrimestre", 30m, "qtdMesAnterior", 10m,
                "qtdMesAtual", 5m, "ultPreco", 31.5m);
            BancoTeste.Insere(banco, "sfl_visita_emitente", "codEmitente", c1, "dataVisita", hoje);
            BancoTeste.Insere(banco, "ldp_ld_visita_negativa", "codMotivo", codRep, "descricao", "Fechado");
            // The refusal received yesterday, with the observation "datasul", is what record 800
            // is expected to show.
            BancoTeste.Insere(banco, "ldp_ld_mov_visita_negativa", "codRep", codRep, "codEmitente", c1, "codMotivo", codRep, "dataReceb", hoje.AddDays(-1), "observacao", "datasul");
            BancoTeste.Insere(banco, "ldp_nota_fiscal", "codEstabel", estab, "serie", "1", "nrNotaFis", "NF" + codRep, "nrPedcli", "PC" + codRep, "vlTotNota", 50m, "dtEmisNota", hoje);
            // For the expected record 702, 100 ordered ÷ 8 units gives 12.5 and 96 invoiced ÷ 8
            // gives 12.
            BancoTeste.Insere(banco, "ldp_it_nota_fiscal", "nrPedcli", "PC" + codRep, "itCodigo", item, "qtFaturada", 8m, "vlTotItem", 96m);
            // Second order, number codRep+1. Its observation embeds "TAB601-0123456789012345", and
            // the pedido test expects only the 22 characters "TAB601-012345678901234" as its
            // identifier.
            BancoTeste.Insere(banco, "ldp_ped_venda", "nrPedido", codRep + 1, "nrPedcli", "PD" + codRep, "codEmitente", c1, "nomeAbrev", abrev, "vlTotPed", 70m, "codSitPed", 3, "completo", "n",
                "observacoes", "Pedido PALM : TAB" + codRep + "-0123456789012345 fim", "dtEmissao", hoje);
            // codigoRejei codRep points to the "Avaria" reason inserted next.
            BancoTeste.Insere(banco, "ldp_devol_cli", "codEstabel", estab, "serie", "1", "nrNotaFis", "NF" + codRep, "codEmitente", c1, "itCodigo", item, "qtDevolvida", 1m, "vlDevol", 12m,
                "dtDevol", hoje, "codigoRejei", codRep);
            BancoTeste.Insere(banco, "ldp_motivo", "codMotivo", codRep, "descricao", "Avaria");
            BancoTeste.Insere(banco, "ldp_fam_comerc", "fmCodCom", (codRep % 1000).ToString(), "descricao", "Familia comercial");
            BancoTeste.Insere(banco, "ldp_ld_grupo_valor", "codGrLinha", codRep, "descricao", "Grupo", "ativo", 1);
            BancoTeste.Insere(banco, "ldp_cidade", "cidade", "Campinas" + codRep, "estado", "SP", "pais", "BRASIL");
            // Only VAREJO gets a subchannel, and the download test expects BARCOS not to be
            // listed.
            BancoTeste.Insere(banco, "ldp_ld_canal_venda", "codCanalVenda", "VAREJO", "descCanalVenda", "Varejo");
            BancoTeste.Insere(banco, "ldp_ld_canal_venda", "codCanalVenda", "BARCOS", "descCanalVenda", "Barcos");
            BancoTeste.Insere(banco, "ldp_ld_sub_canal_venda", "codCanal", "VAREJO", "codSubCanal", "S" + codRep, "descricao", "Sub");
            BancoTeste.Insere(banco, "sp_sfl_acomp_meta", "codRep", codRep, "periodo", mes, "codEstabel", estab, "codEmitente", c1, "itCodigo", item, "metaKg", 100m, "descItem", "Item",
                "realKg", 60m, "saldoKg", 40m, "metaValor", 1000m, "realValor", 600m, "saldoValor", 400m, "percAtingido", 60m);
            // Two items in the same family 7, so the family record is expected once while the item
            // record appears twice.
            foreach (string i in new string[] { item, item + "B" })
                BancoTeste.Insere(banco, "sp_sfl_item", "codRep", codRep, "itCodigo", i, "descItem", "Item " + i, "descAbrev", "It", "unidade", "KG", "codBarras", "789", "qtdCaixa", 12,
                    "caixasCamada", 6, "camadasPallet", 5, "percIpi", 0m, "percDescMax", 5m, "situacao", "A", "codRefer", "R", "descComplementar", "Compl", "unFatur", "KG",
                    "validade", "90 dias", "conservacao", "Seco", "embalagem", "Caixa", "origem", "Nacional", "marca", "Marca", "codFamilia", 7, "descFamilia", "Familia 7");
        }
    }
}
