using System;

namespace Daldeno.Tests
{
    /// <summary>
    /// Um representante com os seus clientes e dados de venda num banco, com códigos próprios (rep r, clientes r*10+1 e r*10+2)
    /// </summary>
    public static class Cenario
    {
        public static readonly DateTime hoje = DateTime.Today;
        public static readonly DateTime mes = new DateTime(hoje.Year, hoje.Month, 1);

        public static void Cria(string b, int r)
        {
            int c1 = r * 10 + 1, c2 = r * 10 + 2;
            string abrev = "CLI" + r, estab = (r % 1000).ToString(), tab = "T" + r, item = "I" + r;
            BancoTeste.Insere(b, "ldp_repres", "codRep", r, "nome", "Rep " + r, "situacao", 1, "eMail", "rep" + r + "@x.com;b@x.com", "telefone1", "1133334444", "estado", "SP", "comisDireta", 2.5m);
            BancoTeste.Insere(b, "ldp_ld_ext_repres", "codRep", r, "userAd", "rep" + r, "vendedorExterno", "S", "naoValidaMeta", "N");
            BancoTeste.Insere(b, "ldp_estabelecimento", "codEstabel", estab, "nome", "Estab " + r);
            BancoTeste.Insere(b, "ldp_ld_ext_repres_estab", "codRep", r, "codEstabel", estab, "padrao", "X");
            foreach (int c in new int[] { c1, c2 })
            {
                BancoTeste.Insere(b, "ldp_emitente", "codEmitente", c, "codRep", r, "nomeEmit", "Cliente " + c, "nomeAbrev", c == c1 ? abrev : abrev + "F", "nomeMatriz", abrev,
                    "cgc", "CNPJ" + c, "insEstadual", "IE", "identific", 1, "indCreCli", 1, "limCredito", 1000m, "limAdicional", 200m, "indAbrangeAval", c == c1 ? 1 : 2,
                    "endereco", "Rua " + c, "enderecoText", "", "bairro", "Centro", "cep", "01000000", "cidade", "Sao Paulo", "estado", "SP", "nomeMicReg", "Capital",
                    "modalidadeAp", "8", "codCondPag", r, "crescimento", 0.5m, "endCobranca", 0, "enderecoCob", "Rua Cob", "bairroCob", "B", "cepCob", "02000000", "cidadeCob", "Osasco", "estadoCob", "SP");
                BancoTeste.Insere(b, "ldp_ext_emitente", "codEmitente", c, "codCanal", r, "codRegiao", 2, "codArea", 3, "codSubCanal", 4, "codSetor", 5, "inativoComercial", "0",
                    "percDesc", 1m, "percVidaUtil", 60m, "horaEnt1", c == c1 ? "8" : "8:30", "horaEnt2", c == c1 ? "14" : "14:3", "horaAtendimento", "8 as 18");
            }
            BancoTeste.Insere(b, "ldp_cont_emit", "codEmitente", c1, "nome", "Contato", "area", "Compras", "cargo", "Gerente", "telefone", "1155556666", "ramalFax", "1", "eMail", "c@x.com");
            BancoTeste.Insere(b, "ldp_loc_entr", "nomeAbrev", abrev, "codEntrega", "PADRAO", "endereco", "Rua Entrega", "enderecoText", "", "bairro", "Bairro", "cep", "03000000", "cidade", "Santos", "estado", "SP");
            BancoTeste.Insere(b, "ldp_cond_pagto", "codCondPag", r, "descricao", "30 dias");
            BancoTeste.Insere(b, "metas_canais", "codCanal", r, "descricao", "Canal " + r);
            BancoTeste.Insere(b, "metas_regioes", "codCanal", r, "codRegiao", 2, "descricao", "Regiao");
            BancoTeste.Insere(b, "metas_areas", "codCanal", r, "codRegiao", 2, "codArea", 3, "descricao", "Area");
            BancoTeste.Insere(b, "metas_sub_canais", "codCanal", r, "codRegiao", 2, "codArea", 3, "codSubCanal", 4, "descricao", "SubCanal");
            BancoTeste.Insere(b, "metas_setores", "codCanal", r, "codRegiao", 2, "codArea", 3, "codSubCanal", 4, "codSetor", 5, "descricao", "Setor");
            BancoTeste.Insere(b, "ldp_ld_visita_emitente", "codEmitente", c1, "codDia", r, "codPeriodicidade", r);
            BancoTeste.Insere(b, "ldp_ld_dia_atendimento", "codDia", r, "descDia", "Segunda");
            BancoTeste.Insere(b, "ldp_ld_periodicidade", "codPeriodicidade", r, "descPeriodicidade", "Semanal");
            BancoTeste.Insere(b, "ldp_ld_perc_desc_cliente", "codEmitente", c1, "percDesc", 2m);
            BancoTeste.Insere(b, "sfl_emitente_status", "codEmitente", c1, "situacao", "Ativo", "status", "OK");
            BancoTeste.Insere(b, "ldp_ld_ext_emit_it_promo", "codEstabel", estab, "codEmitente", c1, "itCodigo", item, "precoPromocao", 9.9m, "dtFimValid", hoje.AddDays(10));
            BancoTeste.Insere(b, "ldp_ld_pedido_min_aprov", "codEmitente", c1, "valorLiberado", 150m, "dtValidade", hoje.AddDays(10));
            BancoTeste.Insere(b, "ldp_ld_pedido_minimo", "codCanal", r, "codRegiao", 0, "codArea", 3, "codSubCanal", 0, "codSetor", 0, "vlPedidoMinimo", 80m);
            BancoTeste.Insere(b, "ldp_titulo", "codEstabel", estab, "codEmitente", c1, "codEsp", "DP", "serie", "1", "nrdocto", "N" + r, "parcela", "1", "dtEmissao", hoje.AddDays(-40),
                "dtVencimen", hoje.AddDays(-10), "vlOriginal", 300m, "vlSaldo", 300m, "estornado", "N");
            BancoTeste.Insere(b, "ldp_titulo", "codEstabel", estab, "codEmitente", c1, "codEsp", "AN", "serie", "1", "nrdocto", "A" + r, "parcela", "1", "dtEmissao", hoje,
                "dtVencimen", hoje, "vlOriginal", 100m, "vlSaldo", 100m, "estornado", "N");
            BancoTeste.Insere(b, "ldp_ped_venda", "nrPedido", r, "nrPedcli", "PC" + r, "codEmitente", c1, "nomeAbrev", abrev, "vlTotPed", 50m, "codSitPed", 1, "completo", "y",
                "observacoes", "obs", "dtEmissao", hoje);
            BancoTeste.Insere(b, "ldp_ped_item", "nrPedcli", "PC" + r, "itCodigo", item, "qtPedida", 8m, "vlTotIt", 100m, "codSitItem", 1);
            BancoTeste.Insere(b, "ldp_ld_tab_pre_cliente", "nomeAbrev", abrev, "codEstabel", estab, "nrTabPre", tab);
            BancoTeste.Insere(b, "ldp_tb_preco", "nrTabPre", tab, "desconto", 3m, "dtIniVal", mes, "dtFimVal", hoje.AddDays(30));
            BancoTeste.Insere(b, "ldp_ld_ext_tb_preco", "nrTabPre", tab, "varMaxPreco", 5m);
            BancoTeste.Insere(b, "prop_dados_item_preco", "codEmpresa", b, "nrTabPre", tab, "itCodigo", item, "precoVenda", 32.05m, "dtIniVal", mes);
            BancoTeste.Insere(b, "ldp_item", "itCodigo", item, "descItem", "Item " + r);
            BancoTeste.Insere(b, "sp_sfl_item_disponibilidade", "codRep", r, "periodo", mes, "codEstabel", estab, "itCodigo", item, "disponibilidade", 100m, "saldoMeta", 40m);
            BancoTeste.Insere(b, "sfl_historico_cliente", "codRep", r, "codEstabel", estab, "codEmitente", c1, "itCodigo", item, "qtdTrimestre", 30m, "qtdMesAnterior", 10m,
                "qtdMesAtual", 5m, "ultPreco", 31.5m);
            BancoTeste.Insere(b, "sfl_visita_emitente", "codEmitente", c1, "dataVisita", hoje);
            BancoTeste.Insere(b, "ldp_ld_visita_negativa", "codMotivo", r, "descricao", "Fechado");
            BancoTeste.Insere(b, "ldp_ld_mov_visita_negativa", "codRep", r, "codEmitente", c1, "codMotivo", r, "dataReceb", hoje.AddDays(-1), "observacao", "datasul");
            BancoTeste.Insere(b, "ldp_nota_fiscal", "codEstabel", estab, "serie", "1", "nrNotaFis", "NF" + r, "nrPedcli", "PC" + r, "vlTotNota", 50m, "dtEmisNota", hoje);
            BancoTeste.Insere(b, "ldp_it_nota_fiscal", "nrPedcli", "PC" + r, "itCodigo", item, "qtFaturada", 8m, "vlTotItem", 96m);
            BancoTeste.Insere(b, "ldp_ped_venda", "nrPedido", r + 1, "nrPedcli", "PD" + r, "codEmitente", c1, "nomeAbrev", abrev, "vlTotPed", 70m, "codSitPed", 3, "completo", "n",
                "observacoes", "Pedido PALM : TAB" + r + "-0123456789012345 fim", "dtEmissao", hoje);
            BancoTeste.Insere(b, "ldp_devol_cli", "codEstabel", estab, "serie", "1", "nrNotaFis", "NF" + r, "codEmitente", c1, "itCodigo", item, "qtDevolvida", 1m, "vlDevol", 12m,
                "dtDevol", hoje, "codigoRejei", r);
            BancoTeste.Insere(b, "ldp_motivo", "codMotivo", r, "descricao", "Avaria");
            BancoTeste.Insere(b, "ldp_fam_comerc", "fmCodCom", (r % 1000).ToString(), "descricao", "Familia comercial");
            BancoTeste.Insere(b, "ldp_ld_grupo_valor", "codGrLinha", r, "descricao", "Grupo", "ativo", 1);
            BancoTeste.Insere(b, "ldp_cidade", "cidade", "Campinas" + r, "estado", "SP", "pais", "BRASIL");
            BancoTeste.Insere(b, "ldp_ld_canal_venda", "codCanalVenda", "VAREJO", "descCanalVenda", "Varejo");
            BancoTeste.Insere(b, "ldp_ld_canal_venda", "codCanalVenda", "BARCOS", "descCanalVenda", "Barcos");
            BancoTeste.Insere(b, "ldp_ld_sub_canal_venda", "codCanal", "VAREJO", "codSubCanal", "S" + r, "descricao", "Sub");
            BancoTeste.Insere(b, "sp_sfl_acomp_meta", "codRep", r, "periodo", mes, "codEstabel", estab, "codEmitente", c1, "itCodigo", item, "metaKg", 100m, "descItem", "Item",
                "realKg", 60m, "saldoKg", 40m, "metaValor", 1000m, "realValor", 600m, "saldoValor", 400m, "percAtingido", 60m);
            foreach (string i in new string[] { item, item + "B" })
                BancoTeste.Insere(b, "sp_sfl_item", "codRep", r, "itCodigo", i, "descItem", "Item " + i, "descAbrev", "It", "unidade", "KG", "codBarras", "789", "qtdCaixa", 12,
                    "caixasCamada", 6, "camadasPallet", 5, "percIpi", 0m, "percDescMax", 5m, "situacao", "A", "codRefer", "R", "descComplementar", "Compl", "unFatur", "KG",
                    "validade", "90 dias", "conservacao", "Seco", "embalagem", "Caixa", "origem", "Nacional", "marca", "Marca", "codFamilia", 7, "descFamilia", "Familia 7");
        }
    }
}
