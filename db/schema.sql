-- Company database (installed into daldeno and cavalo): every table and column that the queries of src/
-- name, and the stored procedures that the library calls.
CREATE TABLE ldp_repres (codRep INT PRIMARY KEY, nome VARCHAR(100), situacao INT, eMail VARCHAR(200), telefone1 VARCHAR(30), estado VARCHAR(2), comisDireta DECIMAL(10,2));
CREATE TABLE ldp_ld_ext_repres (codRep INT PRIMARY KEY, userAd VARCHAR(50), vendedorExterno VARCHAR(1), naoValidaMeta VARCHAR(1), validaMetaPorCanal VARCHAR(1));
CREATE TABLE ldp_ld_ext_repres_estab (codRep INT, codEstabel VARCHAR(5), padrao VARCHAR(1));
CREATE TABLE ldp_estabelecimento (codEstabel VARCHAR(5) PRIMARY KEY, nome VARCHAR(100));
CREATE TABLE ldp_emitente (codEmitente INT PRIMARY KEY, codRep INT, nomeEmit VARCHAR(100), nomeAbrev VARCHAR(30), nomeMatriz VARCHAR(30), cgc VARCHAR(20), insEstadual VARCHAR(20),
    identific INT, indCreCli INT, limCredito DECIMAL(18,2), limAdicional DECIMAL(18,2), indAbrangeAval INT, endereco VARCHAR(100), enderecoText VARCHAR(200), bairro VARCHAR(50),
    cep VARCHAR(10), cidade VARCHAR(50), estado VARCHAR(2), nomeMicReg VARCHAR(50), telefone1 VARCHAR(30), telefone2 VARCHAR(30), email VARCHAR(200), modalidadeAp VARCHAR(2),
    codCondPag INT, crescimento DECIMAL(10,2), codSuframa VARCHAR(20), observacoes VARCHAR(500), nrDiasAtraso INT, endCobranca INT, enderecoCob VARCHAR(100),
    enderecoCobText VARCHAR(200), bairroCob VARCHAR(50), cepCob VARCHAR(10), cidadeCob VARCHAR(50), estadoCob VARCHAR(2));
CREATE TABLE ldp_ext_emitente (codEmitente INT PRIMARY KEY, codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, codSetor INT, inativoComercial VARCHAR(1),
    percDesc DECIMAL(10,2), percVidaUtil DECIMAL(10,2), indEdiNeogrid VARCHAR(10), horaEnt1 VARCHAR(5), horaEnt2 VARCHAR(5), horaAtendimento VARCHAR(50), unFatPadrao VARCHAR(5),
    canalVendaEsp VARCHAR(30), subCanalEsp VARCHAR(30), infoNfe VARCHAR(500));
CREATE TABLE ldp_cont_emit (codEmitente INT, nome VARCHAR(100), area VARCHAR(50), cargo VARCHAR(50), telefone VARCHAR(30), ramalFax VARCHAR(30), eMail VARCHAR(200));
CREATE TABLE ldp_loc_entr (nomeAbrev VARCHAR(30), codEntrega VARCHAR(12), endereco VARCHAR(100), enderecoText VARCHAR(200), bairro VARCHAR(50), cep VARCHAR(10), cidade VARCHAR(50), estado VARCHAR(2));
CREATE TABLE ldp_cond_pagto (codCondPag INT PRIMARY KEY, descricao VARCHAR(100));
CREATE TABLE metas_canais (codCanal INT, descricao VARCHAR(100));
CREATE TABLE metas_regioes (codCanal INT, codRegiao INT, descricao VARCHAR(100));
CREATE TABLE metas_areas (codCanal INT, codRegiao INT, codArea INT, descricao VARCHAR(100));
CREATE TABLE metas_sub_canais (codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, descricao VARCHAR(100));
CREATE TABLE metas_setores (codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, codSetor INT, descricao VARCHAR(100));
CREATE TABLE metas_repres_setor (codRep INT, codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, codSetor INT);
CREATE TABLE ldp_ld_gerente (codGerente INT PRIMARY KEY);
CREATE TABLE ldp_ld_dados_gerente_setor (codGerente INT, codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, codSetor INT);
CREATE TABLE ldp_ld_periodicidade (codPeriodicidade INT PRIMARY KEY, descPeriodicidade VARCHAR(50));
CREATE TABLE ldp_ld_dia_atendimento (codDia INT PRIMARY KEY, descDia VARCHAR(50));
CREATE TABLE ldp_ld_visita_emitente (codEmitente INT, codDia INT, codPeriodicidade INT);
CREATE TABLE sfl_emitente_status (codEmitente INT, situacao VARCHAR(20), status VARCHAR(20));
CREATE TABLE ldp_ld_perc_desc_cliente (codEmitente INT, percDesc DECIMAL(10,2));
CREATE TABLE ldp_ld_ext_emit_it_promo (codEstabel VARCHAR(5), codEmitente INT, itCodigo VARCHAR(16), precoPromocao DECIMAL(18,2), dtFimValid DATETIME);
CREATE TABLE ldp_ld_pedido_min_aprov (codEmitente INT, valorLiberado DECIMAL(18,2), dtValidade DATETIME);
CREATE TABLE ldp_ld_pedido_minimo (codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, codSetor INT, vlPedidoMinimo DECIMAL(18,2));
CREATE TABLE ldp_titulo (codEstabel VARCHAR(5), codEmitente INT, codEsp VARCHAR(2), serie VARCHAR(5), nrdocto VARCHAR(16), parcela VARCHAR(2), dtEmissao DATETIME, dtVencimen DATETIME,
    vlOriginal DECIMAL(18,2), vlSaldo DECIMAL(18,2), estornado VARCHAR(1));
CREATE TABLE ldp_ld_grupo_valor (codGrLinha INT, descricao VARCHAR(100), ativo INT);
CREATE TABLE ldp_fam_comerc (fmCodCom VARCHAR(8), descricao VARCHAR(100));
CREATE TABLE ldp_ld_tab_pre_cliente (nomeAbrev VARCHAR(30), codEstabel VARCHAR(5), nrTabPre VARCHAR(8));
CREATE TABLE ldp_tb_preco (nrTabPre VARCHAR(8), desconto DECIMAL(10,2), dtIniVal DATETIME, dtFimVal DATETIME);
CREATE TABLE ldp_ld_ext_tb_preco (nrTabPre VARCHAR(8), varMaxPreco DECIMAL(10,2));
CREATE TABLE ldp_ld_visita_negativa (codMotivo INT PRIMARY KEY, descricao VARCHAR(100));
CREATE TABLE ldp_ld_mov_visita_negativa (codRep INT, codEmitente INT, codMotivo INT, dataReceb DATETIME, observacao VARCHAR(150));
CREATE TABLE sfl_historico_cliente (codRep INT, codEstabel VARCHAR(5), codEmitente INT, itCodigo VARCHAR(16), qtdTrimestre DECIMAL(18,2), qtdMesAnterior DECIMAL(18,2),
    qtdMesAtual DECIMAL(18,2), ultPreco DECIMAL(18,2));
CREATE TABLE sfl_visita_emitente (codEmitente INT, dataVisita DATETIME);
CREATE TABLE ldp_item (itCodigo VARCHAR(16) PRIMARY KEY, descItem VARCHAR(100));
CREATE TABLE ldp_ld_ext_item (itCodigo VARCHAR(16), itCodigoSimilar VARCHAR(16));
CREATE TABLE ldp_ld_essencia (codEssencia VARCHAR(16), descricao VARCHAR(100));
CREATE TABLE ldp_ld_item_nao_trava_meta (itCodigo VARCHAR(16), dtValidade DATETIME);
CREATE TABLE ldp_ld_fat_conv_un (itCodigo VARCHAR(16), unPadrao VARCHAR(2), unConv VARCHAR(2), multiplicador DECIMAL(18,4));
CREATE TABLE ldp_ped_venda (nrPedido INT, nrPedcli VARCHAR(12), codEmitente INT, nomeAbrev VARCHAR(30), vlTotPed DECIMAL(18,2), codSitPed INT, completo VARCHAR(1),
    observacoes VARCHAR(500), dtEmissao DATETIME);
CREATE TABLE ldp_ped_item (nrPedcli VARCHAR(12), itCodigo VARCHAR(16), qtPedida DECIMAL(18,2), vlTotIt DECIMAL(18,2), codSitItem INT);
CREATE TABLE ldp_nota_fiscal (codEstabel VARCHAR(5), serie VARCHAR(5), nrNotaFis VARCHAR(16), nrPedcli VARCHAR(12), vlTotNota DECIMAL(18,2), dtEmisNota DATETIME);
CREATE TABLE ldp_it_nota_fiscal (nrPedcli VARCHAR(12), itCodigo VARCHAR(16), qtFaturada DECIMAL(18,2), vlTotItem DECIMAL(18,2));
CREATE TABLE ldp_devol_cli (codEstabel VARCHAR(5), serie VARCHAR(5), nrNotaFis VARCHAR(16), codEmitente INT, itCodigo VARCHAR(16), qtDevolvida DECIMAL(18,2), vlDevol DECIMAL(18,2),
    dtDevol DATETIME, codigoRejei INT);
CREATE TABLE ldp_motivo (codMotivo INT PRIMARY KEY, descricao VARCHAR(100));
CREATE TABLE ldp_cidade (cidade VARCHAR(50), estado VARCHAR(2), pais VARCHAR(30));
CREATE TABLE ldp_ld_canal_venda (codCanalVenda VARCHAR(12), descCanalVenda VARCHAR(100));
CREATE TABLE ldp_ld_sub_canal_venda (codCanal VARCHAR(12), codSubCanal VARCHAR(12), descricao VARCHAR(100));
CREATE TABLE ldp_w_ped_venda (nrPedidoPalm VARCHAR(30), nrPedidoEms INT);
CREATE TABLE ldp_ld_despesa_fixa (DtIniValidade DATETIME, CodCanal INT, CodRegiao INT, DfMatriz DECIMAL(18,2), DfRegional DECIMAL(18,2));
CREATE TABLE sfl_edi_visita_negativa (id VARCHAR(22), codRep INT, codEmitente INT, data DATETIME, hora VARCHAR(5), codMotivoNaoVenda INT, obsAdicional VARCHAR(150), codEmpresa INT,
    latitude DECIMAL(18,8), longitude DECIMAL(18,8));
CREATE TABLE sfl_edi_pedido (idPedido VARCHAR(22), codRep INT, dataPedido DATETIME, horaPedido VARCHAR(5), codEstabel VARCHAR(5), codEmitente INT, codFormaPagto INT, codCondPagto INT,
    percDescFin DECIMAL(10,2), localEntrega VARCHAR(12), dataEntrega DATETIME, horaEntregaInicio VARCHAR(5), horaEntregaFinal VARCHAR(5), valTotMercadoria DECIMAL(18,2),
    valDesconto DECIMAL(18,2), valTotPedido DECIMAL(18,2), obsPedido VARCHAR(150), obsNfe VARCHAR(150), nrPedidoCliente VARCHAR(10), codEmpresa INT, latitude DECIMAL(18,8),
    longitude DECIMAL(18,8));
CREATE TABLE sfl_edi_item_pedido (idPedido VARCHAR(22), sequencia INT, itCodigo VARCHAR(16), qtdCaixa INT, qtdKg DECIMAL(18,2), precoUnitario DECIMAL(18,2), total DECIMAL(18,2),
    codTabPre VARCHAR(8), tipoPreco VARCHAR(1), dataValidade DATETIME, unFatur VARCHAR(2));
CREATE TABLE sfl_edi_coordenada (codRep INT, data DATETIME, latitude DECIMAL(18,8), longitude DECIMAL(18,8), precisao DECIMAL(10,2), provider VARCHAR(30));
CREATE TABLE sfl_edi_evento (codRep INT, data DATETIME, origem VARCHAR(100), valor VARCHAR(200));
CREATE TABLE sfl_log_pedido (codRep INT, data DATETIME, request VARCHAR(8000), registro VARCHAR(8000));
CREATE TABLE prop_gerente (userAd VARCHAR(50), nomeGerente VARCHAR(100));
CREATE TABLE prop_supervisor (userAd VARCHAR(50), nomeSupervisor VARCHAR(100));
CREATE TABLE prop_proposta (idProposta VARCHAR(30) PRIMARY KEY, codRep INT, codEmitenteOrigem INT, codEmitenteDestino INT, dataProposta DATETIME, dataValidade DATETIME, statusProposta INT);
CREATE TABLE prop_proposta_carac (idProposta VARCHAR(30), percObjDaldeno DECIMAL(10,2), percObjCavalo DECIMAL(10,2));
CREATE TABLE prop_sub_proposta (idProposta VARCHAR(30), codEmpresa VARCHAR(10), vlSubProposta DECIMAL(18,2));
CREATE TABLE prop_item_sub_proposta (idProposta VARCHAR(30), codEmpresa VARCHAR(10), itCodigo VARCHAR(16), qtdCaixa INT, qtdKg DECIMAL(18,2), precoUnitario DECIMAL(18,2));
CREATE TABLE prop_item_sub_proposta_pause (codRep INT, codEmitente INT, itCodigo VARCHAR(16), qtdKg DECIMAL(18,2), dtValidade DATETIME);
CREATE TABLE prop_sub_proposta_carac (codRep INT, codEmitente INT, codEmpresa VARCHAR(10), periodo DATETIME, codCanal INT, codRegiao INT, codArea INT, codSubCanal INT, codSetor INT,
    objIdeal DECIMAL(10,2), objMinimo DECIMAL(10,2));
CREATE TABLE prop_historico (codRep INT, usuario VARCHAR(50), codEmitente INT, acao VARCHAR(100), data DATETIME);
CREATE TABLE prop_dados_item_objetivo_frete (codEmpresa VARCHAR(10), codEmitente INT, codEstabel VARCHAR(5), frete DECIMAL(10,2));
CREATE TABLE prop_dados_item_objetivo_logistica (codEmpresa VARCHAR(10), codEmitente INT, codEstabel VARCHAR(5), faixaInicial DECIMAL(18,2), faixaFinal DECIMAL(18,2), logistica DECIMAL(10,2));
CREATE TABLE prop_dados_item_preco (codEmpresa VARCHAR(10), nrTabPre VARCHAR(8), itCodigo VARCHAR(16), precoVenda DECIMAL(18,2), dtIniVal DATETIME);
CREATE TABLE prop_dados_indicador_mes (empresa VARCHAR(10), codRep INT, periodo DATETIME, indicador VARCHAR(50), meta DECIMAL(18,2), real DECIMAL(18,2));
CREATE TABLE acc_usuario (codUsuario VARCHAR(50) PRIMARY KEY, nomeUsuario VARCHAR(100), status BIT);
CREATE TABLE acc_permissao (codPermissao INT IDENTITY(1,1) PRIMARY KEY, nomePermissao VARCHAR(100), obsPermissao VARCHAR(200));
CREATE TABLE acc_modulo (codModulo VARCHAR(50) PRIMARY KEY, nomeModulo VARCHAR(100));
CREATE TABLE acc_x_usuario_permissao (codUsuario VARCHAR(50), codPermissao INT);
CREATE TABLE acc_x_modulo_permissao (codModulo VARCHAR(50), codPermissao INT);
-- What the procedures return where no table above holds it
CREATE TABLE sp_sfl_item (codRep INT, itCodigo VARCHAR(16), descItem VARCHAR(100), descAbrev VARCHAR(30), unidade VARCHAR(2), codBarras VARCHAR(20), qtdCaixa INT, caixasCamada INT,
    camadasPallet INT, percIpi DECIMAL(10,2), percDescMax DECIMAL(10,2), situacao VARCHAR(1), codRefer VARCHAR(20), descComplementar VARCHAR(200), unFatur VARCHAR(2),
    validade VARCHAR(20), conservacao VARCHAR(50), embalagem VARCHAR(50), origem VARCHAR(20), marca VARCHAR(30), codFamilia INT, descFamilia VARCHAR(100));
CREATE TABLE sp_sfl_item_disponibilidade (codRep INT, periodo DATETIME, codEstabel VARCHAR(5), itCodigo VARCHAR(16), disponibilidade DECIMAL(18,2), saldoMeta DECIMAL(18,2));
CREATE TABLE sp_sfl_acomp_meta (codRep INT, periodo DATETIME, codEstabel VARCHAR(5), codEmitente INT, itCodigo VARCHAR(16), metaKg DECIMAL(18,2), descItem VARCHAR(100),
    realKg DECIMAL(18,2), saldoKg DECIMAL(18,2), metaValor DECIMAL(18,2), realValor DECIMAL(18,2), saldoValor DECIMAL(18,2), percAtingido DECIMAL(10,2));
CREATE TABLE sp_prop_dados_item (codRep INT, codEmitente INT, codEstabel VARCHAR(5), nrTabPre VARCHAR(8), itCodigo VARCHAR(16), periodo DATETIME, descItem VARCHAR(100),
    precoVenda DECIMAL(18,2), qtdHistorico DECIMAL(18,2));
GO
CREATE PROCEDURE sp_sfl_item @codRep INT AS
SELECT itCodigo, descItem, descAbrev, unidade, codBarras, qtdCaixa, caixasCamada, camadasPallet, percIpi, percDescMax, situacao, codRefer, descComplementar, unFatur, validade,
    conservacao, embalagem, origem, marca, codFamilia, descFamilia
FROM sp_sfl_item WHERE codRep = @codRep ORDER BY itCodigo;
GO
CREATE PROCEDURE sp_sfl_preco_item @codRep INT AS
SELECT pr.nrTabPre, pr.itCodigo, pr.precoVenda, pr.dtIniVal FROM prop_dados_item_preco pr
WHERE pr.nrTabPre IN (SELECT tb.nrTabPre FROM ldp_ld_tab_pre_cliente tb INNER JOIN ldp_emitente em ON em.nomeAbrev = tb.nomeAbrev WHERE em.codRep = @codRep)
GROUP BY pr.nrTabPre, pr.itCodigo, pr.precoVenda, pr.dtIniVal;
GO
CREATE PROCEDURE sp_sfl_item_disponibilidade @codRep INT, @validaMetaGerente INT, @periodo DATETIME AS
SELECT codEstabel, itCodigo, disponibilidade, saldoMeta FROM sp_sfl_item_disponibilidade WHERE codRep = @codRep AND periodo = @periodo;
GO
CREATE PROCEDURE sp_sfl_acomp_meta @codRep INT, @periodoIni DATETIME, @periodoFim DATETIME AS
SELECT codEstabel, codEmitente, itCodigo, metaKg, descItem, realKg, saldoKg, metaValor, realValor, saldoValor, percAtingido
FROM sp_sfl_acomp_meta WHERE codRep = @codRep AND periodo BETWEEN @periodoIni AND @periodoFim;
GO
CREATE PROCEDURE sp_sfl_valida_leapi008a @codEstabel VARCHAR(5), @itCodigo VARCHAR(16), @codRep INT, @data DATETIME, @pedCli VARCHAR(10), @valMetaGer BIT AS
SELECT ISNULL((SELECT SUM(di.disponibilidade) FROM sp_sfl_item_disponibilidade di WHERE di.codRep = @codRep AND di.codEstabel = @codEstabel AND di.itCodigo = @itCodigo
    AND YEAR(di.periodo) = YEAR(@data) AND MONTH(di.periodo) = MONTH(@data)), 0) AS disponibilidade;
GO
CREATE PROCEDURE sp_prop_dados_item @codRep INT, @codEmitente INT, @codEstabel VARCHAR(5), @nrTabPre VARCHAR(8), @itCodigo VARCHAR(16), @periodo DATETIME, @somenteHist BIT,
    @pesquisaPorEssencia BIT, @codEssencia VARCHAR(16), @idProposta VARCHAR(30), @propostaClonada VARCHAR(1) AS
SELECT itCodigo, descItem, precoVenda, qtdHistorico FROM sp_prop_dados_item
WHERE codRep = @codRep AND codEmitente = @codEmitente AND codEstabel = @codEstabel AND nrTabPre = @nrTabPre AND periodo = @periodo
    AND (ISNULL(@itCodigo, '') = '' OR itCodigo = @itCodigo);
GO
CREATE PROCEDURE sp_prop_dados_item_disp @codRep INT, @codEmitente INT, @validaMetaGerente BIT, @periodo DATETIME, @idProposta VARCHAR(30) AS
SELECT codEstabel, itCodigo, disponibilidade, saldoMeta FROM sp_sfl_item_disponibilidade WHERE codRep = @codRep AND periodo = @periodo;
GO
