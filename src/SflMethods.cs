/*
 * Builds read-only SQL queries and stored-procedure calls and returns their results as DataTables,
 * scoped to the representative code and database name given to the constructor. Each query method
 * writes its text into the shared sql field, creates a new Conexao in the shared conexao field,
 * adds named parameters, and passes the text and banco to ExecuteReader, ExecuteReaderSp or
 * ExecuteScalar. Client queries append a WHERE fragment from a retornaWhereCliente overload. That
 * fragment either limits rows to valid clients of the representative or, when codEmitente is
 * nonzero, pins one client. Because sql and conexao are instance fields overwritten by every
 * query, one instance should not run two queries at the same time. A ConexaoException from any
 * query is rethrown as a plain Exception whose message starts with the class and method name in
 * brackets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldeno.Util;
using System.Data;

namespace Daldeno.Business
{
    /// <summary>
    /// Only codRep and banco carry meaning from one call to the next. The sql and conexao fields
    /// are overwritten at the start of each query, so reading them afterwards shows only the last
    /// query.
    /// </summary>
    public class SflMethods
    {
        /// <summary>
        /// Each query replaces this with a new Conexao before adding parameters, so a parameter
        /// added for one query is never sent with the next.
        /// </summary>
        private Conexao conexao;
        /// <summary>
        /// Holds the SQL text, or the stored-procedure name, of the current query. Some methods
        /// reassign it and then append to it in several steps before running it.
        /// </summary>
        private string sql;
        private int codRep;
        /// <summary>
        /// Passed as the database argument on every execute call. The exceptions are
        /// validaPedidoLeapi008a and getValidaMetaEstoque, whose own banco parameter hides this
        /// field.
        /// </summary>
        private string banco;
        private DataTable table = new DataTable();

        /// <summary>
        /// Only stores the two values the queries read. Nothing touches the database until a query
        /// method is called.
        /// </summary>
        public SflMethods(int codRep, string banco)
        {
            this.codRep = codRep;
            this.banco = banco;
        }

        public DataTable tableVendedor()
        {
            try
            {
                // The three-part names tie both tables to one named database, whatever the current
                // database of the connection opened for banco.
                sql = "SELECT re.codRep, re.nome, ex.userAd, 1 FROM [daldeno].[dbo].[ldp_repres] re " +
                        "INNER JOIN [daldeno].[dbo].[ldp_ld_ext_repres] ex ON re.codRep = ex.codRep ";
                        // Both branches repeat the situacao, userAd and vendedorExterno conditions
                        // and differ only in the codRep test, so a change to one condition has to
                        // be made in both strings.
                        sql += codRep != 0 ? " WHERE re.codRep=@codRep AND re.situacao=1 AND userAd <> '' " +
                                             " AND ex.vendedorExterno='S' " : " WHERE re.situacao=1 AND userAd <> '' " +
                                             " AND ex.vendedorExterno='S' ";

                conexao = new Conexao();
                // The parameter is added under the same codRep != 0 test that put @codRep into the
                // text, so the two checks must stay identical.
                if(codRep != 0) conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                // Only ConexaoException is caught here. Its message is kept behind the method
                // label, but the exception object itself is not passed on, and any other exception
                // type leaves the method unchanged.
                throw new Exception("[SflMethods].[tableVendedor] " + e.Message);
            }
        }

        /// <summary>
        /// Lists the establishments linked to the representative, each with its padrao flag and its
        /// name from the establishment table. No client filter applies.
        /// </summary>
        public DataTable tableEstabelec()
        {
            try
            {
                sql = "SELECT re.codEstabel, es.nome, re.padrao FROM ldp_ld_ext_repres_estab re " +
                        "INNER JOIN ldp_estabelecimento es ON es.codEstabel = re.codEstabel WHERE re.codRep=@codRep ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e) {
                throw new Exception("[SflMethods].[tableEstabelec] " + e.Message);
            }
        }

        /// <summary>
        /// Returns client contacts. A nonzero codRep limits them to that representative's clients.
        /// A nonzero codEmitente returns only that client's contacts; zero applies the validity and
        /// inativoComercial filter instead.
        /// </summary>
        public DataTable tableContEmit(int codEmitente)
        {
            try
            {
                sql = "SELECT es.codEmitente, em.nome, em.area, em.cargo, em.telefone, em.ramalFax, em.eMail FROM ldp_cont_emit em " +
                        "INNER JOIN ldp_emitente es ON es.codEmitente = em.codEmitente " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = es.codEmitente ";

                // Opens the WHERE clause with the representative test only when codRep is nonzero.
                // The client fragment appended next begins with " and".
                sql += codRep != 0 ? " WHERE es.codRep=@codRep " : "";
                
                // Here es is the ldp_emitente alias and ex the ldp_ext_emitente alias, matching
                // the joins above.
                sql += retornaWhereCliente("es", "ex", codEmitente);

                conexao = new Conexao();
                if (codRep != 0) conexao.AdicionaParametro("@codRep", codRep);
                    
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableContEmit] " + e.Message);
            }
        }
        
        /// <summary>
        /// Returns billing address columns for the representative's clients. Clients whose
        /// endCobranca equals their own codEmitente are left out, so only clients billed at another
        /// record appear.
        /// </summary>
        public DataTable tableClientesEndereco(int codEmitente)
        {
            try
            {
                sql = "SELECT em.codEmitente, em.enderecoCob, em.enderecoCobText, em.bairroCob, em.cepCob, em.cidadeCob, em.estadoCob FROM ldp_emitente em " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep AND (em.codEmitente != em.endCobranca) " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableClientesEndereco] " + e.Message);
            }
        }
        
        /// <summary>
        /// Returns delivery locations for the representative's clients. The join uses nomeAbrev
        /// rather than codEmitente, so a location attaches to every client row that shares the
        /// short name.
        /// </summary>
        public DataTable tableLocEntr(int codEmitente)
        {
            try
            {
                sql = "SELECT em.codEmitente, lo.codEntrega, lo.endereco, lo.enderecoText, lo.bairro, lo.cep, lo.cidade, lo.estado FROM ldp_loc_entr lo " +
                        "INNER JOIN ldp_emitente em ON em.nomeAbrev = lo.nomeAbrev " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableLocEntr] " + e.Message);
            }
        }

        /// <summary>
        /// Returns each payment condition used by at least one valid, commercially active client of
        /// the representative. GROUP BY folds the one-row-per-client join into one row per
        /// condition. No single-client case exists here.
        /// </summary>
        public DataTable tableCondPagto()
        {
            try
            {
                // Only ldp_cond_pagto is named with its database; the joined tables resolve in the
                // connection's current database.
                sql = "SELECT pg.codCondPag, pg.descricao FROM [daldeno].[dbo].[ldp_cond_pagto] pg " +
	                    "INNER JOIN ldp_emitente em ON em.codCondPag = pg.codCondPag " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
	                    "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex") + " GROUP BY pg.codCondPag, pg.descricao ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableCondPagto] " + e.Message);
            }
        }

        /// <summary>
        /// Lists the sales channels that at least one valid, commercially active client of the
        /// representative belongs to, one row per channel after grouping.
        /// </summary>
        public DataTable tableCanalVenda()
        {
            try
            {
                sql = "SELECT ca.codCanal, ca.descricao FROM metas_canais ca " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codCanal = ca.codCanal " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ex.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex") + " GROUP BY ca.codCanal, ca.descricao ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableCanalVenda] " + e.Message);
            }
        }

        /// <summary>
        /// Regions are keyed by channel and region together, because the join matches a region code
        /// only inside its channel. Two channels can therefore share a region code without mixing
        /// rows.
        /// </summary>
        public DataTable tableRegiaoVenda()
        {
            try
            {
                sql = "SELECT re.codCanal, re.codRegiao, re.descricao FROM metas_regioes re " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codCanal = re.codCanal and ex.codRegiao = re.codRegiao " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ex.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex") + " GROUP BY re.codCanal, re.codRegiao, re.descricao ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableRegiaoVenda] " + e.Message);
            }
        }

        /// <summary>
        /// Lists the areas used by the representative's clients, keyed by channel, region and area.
        /// This query uses the one-argument fragment, so inativoComercial is not tested and
        /// commercially inactive clients still contribute areas.
        /// </summary>
        public DataTable tableAreaVenda()
        {
            try
            {
                // The one-argument fragment starts with "and" and no space, so it depends on the
                // trailing space after @codRep in the text before it.
                sql = "SELECT ar.codCanal, ar.codRegiao, ar.codArea, ar.descricao FROM metas_areas ar " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codCanal = ar.codCanal and ex.codRegiao = ar.codRegiao and ex.codArea = ar.codArea " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ex.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em") + " GROUP BY ar.codCanal, ar.codRegiao, ar.codArea, ar.descricao ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableAreaVenda] " + e.Message);
            }
        }

        /// <summary>
        /// Lists subchannels keyed by the four-code prefix down to subchannel. Like the area query,
        /// it uses the fragment without the inativoComercial test.
        /// </summary>
        public DataTable tableSubCanalVenda()
        {
            try
            {
                sql = "SELECT sb.codCanal, sb.codRegiao, sb.codArea, sb.codSubCanal, sb.descricao FROM metas_sub_canais sb " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codCanal = sb.codCanal and ex.codRegiao = sb.codRegiao and ex.codArea = sb.codArea and ex.codSubCanal = sb.codSubCanal " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ex.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em") + " GROUP BY sb.codCanal, sb.codRegiao, sb.codArea, sb.codSubCanal, sb.descricao ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableSubCanalVenda] " + e.Message);
            }
        }

        /// <summary>
        /// Lists the deepest of the five structure levels. Each level is matched on the full chain
        /// of codes from channel down to itself, so the setor key has five parts.
        /// </summary>
        public DataTable tableSetorVenda()
        {
            try
            {
                sql = "SELECT se.codCanal, se.codRegiao, se.codArea, se.codSubCanal, se.codSetor, se.descricao FROM metas_setores se " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codCanal = se.codCanal and ex.codRegiao = se.codRegiao and ex.codArea = se.codArea and ex.codSubCanal = se.codSubCanal and ex.codSetor = se.codSetor " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ex.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em") + " GROUP BY se.codCanal, se.codRegiao, se.codArea, se.codSubCanal, se.codSetor, se.descricao ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableSetorVenda] " + e.Message);
            }
        }

        /// <summary>
        /// Returns, for each of the representative's clients, the five structure descriptions from
        /// channel to sector, plus the client code. The inner joins drop any client whose codes
        /// have no matching row at some level. No validity fragment is applied.
        /// </summary>
        public DataTable tableEstruturaCliente()
        {
            try
            {
                // All five description columns share the name Descricao, so only their position
                // tells channel, region, area, subchannel and sector apart.
                sql = "SELECT ca.Descricao, re.Descricao, ar.Descricao, su.Descricao, se.Descricao, ex.codEmitente FROM ldp_ext_emitente ex " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ex.codEmitente " +
                        "INNER JOIN metas_canais ca ON ca.CodCanal = ex.CodCanal " +
                        "INNER JOIN metas_regioes re ON re.CodCanal = ex.CodCanal and re.CodRegiao = ex.CodRegiao " +
                        "INNER JOIN metas_areas ar ON ar.CodCanal = ex.CodCanal and ar.CodRegiao = ex.CodRegiao and ar.CodArea = ex.CodArea " +
                        "INNER JOIN metas_sub_canais su ON su.CodCanal = ex.CodCanal and su.CodRegiao = ex.CodRegiao and su.CodArea = ex.CodArea and su.CodSubCanal = ex.CodSubCanal " +
                        "INNER JOIN metas_setores se ON  se.CodCanal = ex.CodCanal and se.CodRegiao = ex.CodRegiao and se.CodArea = ex.CodArea and se.CodSubCanal = ex.CodSubCanal and se.CodSetor = ex.CodSetor " +
                        "WHERE em.CodRep=@codRep ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableEstruturaCliente] " + e.Message);
            }
        }

        /// <summary>
        /// Returns every periodicity code and description, with no representative or client filter
        /// and no parameters.
        /// </summary>
        public DataTable tablePeriodicidade()
        {
            try
            {
                sql = "SELECT pe.codPeriodicidade, pe.descPeriodicidade FROM ldp_ld_periodicidade pe ";

                conexao = new Conexao();
                
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tablePeriodicidade] " + e.Message);
            }
        }

        /// <summary>
        /// Returns every service-day code and description, with no filter; no parameters are added
        /// before execution.
        /// </summary>
        public DataTable tableDiaAtendimento()
        {
            try
            {
                sql = " SELECT pe.codDia, pe.descDia FROM ldp_ld_dia_atendimento pe ";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableDiaAtendimento] " + e.Message);
            }
        }

        /// <summary>
        /// Returns promotional item prices for the representative's clients, or for one client. The
        /// fifth column is always the constant '01/01/1900'.
        /// </summary>
        public DataTable tablePrecoPromo(int codEmitente)
        {
            try
            {
                // GETDATE()-1 subtracts one day and keeps the time. Example: run at 10:00, a
                // date-only dtFimValid of today (00:00) is later than yesterday 10:00 and passes,
                // while yesterday's date (00:00) fails.
                sql = "SELECT po.codEstabel, em.codEmitente, po.itCodigo, po.precoPromocao, '01/01/1900',po.dtFimValid " +
                        "FROM ldp_ld_ext_emit_it_promo po " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = po.codEmitente " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep AND po.dtFimValid > GETDATE()-1 " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tablePrecoPromo] " + e.Message);
            }
        }
      
        /// <summary>
        /// Returns approved minimum-order values for valid, active clients whose dtValidade is not
        /// earlier than the moment of the call.
        /// </summary>
        public DataTable tablePedidoMinimoAprov()
        {
            try
            {
                sql = "SELECT em.codEmitente, av.valorLiberado FROM ldp_ld_pedido_min_aprov av " +
                        "INNER JOIN ldp_emitente em ON av.codEmitente = em.codEmitente " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep AND av.dtValidade >= @dtValidade " + retornaWhereCliente("em", "ex");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                // The full current time is bound. Example: at 10:00 a date-only dtValidade of
                // today (00:00) is earlier and is excluded, unlike the GETDATE()-1 tests used
                // elsewhere.
                conexao.AdicionaParametro("@dtValidade", DateTime.Now);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tablePedidoMinimoAprov] " + e.Message);
            }
        }

        /// <summary>
        /// Returns open receivables: titles with vlSaldo above zero and a species other than 'AN',
        /// for one client or the whole valid portfolio.
        /// </summary>
        public DataTable tableTitulos(int codEmitente)
        {
            try
            {
                sql = "SELECT ti.codEstabel, ti.codEmitente, ti.codEsp, ti.serie, ti.nrdocto, ti.parcela, ti.dtEmissao, ti.dtVencimen, ti.vlOriginal, ti.vlSaldo FROM ldp_titulo ti " +
                        "INNER JOIN ldp_emitente em ON em.codEmitente = ti.codEmitente " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep AND ti.codEsp != 'AN' AND vlSaldo > 0 " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableTitulos] " + e.Message);
            }
        }

        /// <summary>
        /// Returns only value groups with ativo = 1, from the table pinned by its three-part name.
        /// </summary>
        public DataTable tableGrupoLinha()
        {
            try
            {
                sql = "SELECT va.codGrLinha, va.descricao FROM [daldeno].[dbo].[ldp_ld_grupo_valor] va WHERE va.ativo = 1 ";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableGrupoLinha] " + e.Message);
            }
        }

        /// <summary>
        /// Returns fmCodCom and descricao for every row of ldp_fam_comerc, with no filter.
        /// </summary>
        public DataTable tableGrupoLinhaGambiarra()
        {
            try
            {
                sql = "select fmCodCom,descricao from ldp_fam_comerc";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableGrupoLinhaGambiarra] " + e.Message);
            }
        }

        /// <summary>
        /// Reads the same table as its neighbours. fmCodCom is repeated so the result has three
        /// columns: code, code, description.
        /// </summary>
        public DataTable tableCategoriaLinha()
        {
            try
            {
                sql = "SELECT fmCodCom, fmCodCom, descricao FROM ldp_fam_comerc";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableCategoriaLinha] " + e.Message);
            }
        }

        /// <summary>
        /// Reads the same table again, with fmCodCom three times and the description fourth, giving
        /// a four-column result.
        /// </summary>
        public DataTable tableLinha()
        {
            try
            {
                sql = "select fmCodCom,fmCodCom,fmCodCom,descricao from ldp_fam_comerc";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableLinha] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the price table number per client and establishment. The price-table rows attach
        /// to clients through nomeAbrev, then pass the validity and inativoComercial filter.
        /// </summary>
        public DataTable tableTabPreCliente()
        {
            try
            {
                sql = "SELECT em.codEmitente, tb.codEstabel, tb.nrTabPre FROM ldp_ld_tab_pre_cliente tb " +
                        "INNER JOIN ldp_emitente em on em.nomeAbrev = tb.nomeAbrev " +
                        "INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableTabPreCliente] " + e.Message);
            }
        }

        public DataTable tableVisitaNegativa()
        {
            try
            {
                sql = "SELECT codMotivo, descricao FROM ldp_ld_visita_negativa ";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableVisitaNegativa] " + e.Message);
            }
        }

        /// <summary>
        /// Returns price tables used by at least one valid, active client of the representative
        /// whose dtFimVal is later than the same time yesterday. GROUP BY removes the repeats that
        /// come from several clients sharing one table.
        /// </summary>
        public DataTable tableTabelaPreco()
        {
            try
            {
                sql = "SELECT pe.nrTabPre, ta.varMaxPreco, pe.desconto, pe.dtIniVal, pe.dtFimVal FROM ldp_tb_preco pe " +
                        "INNER JOIN ldp_ld_ext_tb_preco ta ON ta.nrTabPre = pe.nrTabPre " +
                        "INNER JOIN ldp_ld_tab_pre_cliente tb ON tb.nrTabPre = ta.nrTabPre " +
                        "INNER JOIN ldp_emitente em ON em.nomeAbrev = tb.nomeAbrev " +
                        "INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente " +
                        "WHERE em.codRep=@codRep AND pe.dtFimVal > GETDATE()-1 " + retornaWhereCliente("em", "ex") +
                        " GROUP BY pe.nrTabPre, ta.varMaxPreco, pe.desconto, pe.dtIniVal, pe.dtFimVal  ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableTabelaPreco] " + e.Message);
            }
        }

        public DataTable tablePreco()
        {
            try
            {
                sql = "sp_sfl_preco_item";

                conexao = new Conexao();

                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReaderSp(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tablePreco] " + e.Message);
            }
        }

        /// <summary>
        /// The period is the current month, from its 1st to its last day. Example: on 15/03 the
        /// range is 01/03 to 31/03.
        /// </summary>
        public DataTable tableAcompMeta()
        {
            try
            {
                sql = "sp_sfl_acomp_meta";

                conexao = new Conexao();

                conexao.AdicionaParametro("@codRep", codRep);
                // Day 1 of the current month, at midnight.
                conexao.AdicionaParametro("@periodoIni", new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
                // Adding a month to day 1 and stepping back a day always lands on the month's last
                // day. Example: in a leap year, 01/02 becomes 01/03 and then 29/02.
                conexao.AdicionaParametro("@periodoFim", new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1));

                return conexao.ExecuteReaderSp(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableAcompMeta] " + e.Message);
            }
        }

        /// <summary>
        /// Returns per-item quantities and the last price for the representative's clients, from
        /// sfl_historico_cliente. Only codRep and, optionally, one client filter the rows; the
        /// validity fragment is not used.
        /// </summary>
        public DataTable tableHistoricoCliente(int codEmitente)
        {
            try
            {
                sql = "SELECT codEstabel, codEmitente, itCodigo, qtdTrimestre, qtdMesAnterior, qtdMesAtual, ultPreco FROM sfl_historico_cliente " +
                        "WHERE codRep=@codRep " + (codEmitente != 0 ? " and codEmitente=" + codEmitente : " ");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableHistoricoCliente] " + e.Message);
            }
        }

        /// <summary>
        /// Returns recorded negative visits with their reason text, newest first. ne.data must fall
        /// between dataIni and dataFim inclusive, and missing coordinates come back as 0.
        /// </summary>
        public DataTable tableHistoricoVisitasNegativas(int codEmitente, DateTime dataIni, DateTime dataFim)
        {
            try
            {
                // The eight columns are date, client, reason code, reason text, note, time,
                // latitude and longitude, in the same order as the other negative-visit query.
                sql = "SELECT ne.data, ne.codEmitente, ne.codMotivoNaoVenda, vne.descricao, ne.obsAdicional, ne.hora, ISNULL(ne.latitude,0), ISNULL(ne.longitude,0) " +
                        "FROM sfl_edi_visita_negativa ne " +
                        "INNER JOIN ldp_ld_visita_negativa vne ON vne.codMotivo = ne.codMotivoNaoVenda " +
                        "WHERE ne.codRep=@codRep AND ne.data between @dataIni and @dataFim " + (codEmitente != 0 ? " and ne.codEmitente=" + codEmitente : " ") + " order by ne.data desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableHistoricoVisitasNegativas] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the same eight-column layout from ldp_ld_mov_visita_negativa, filtered on
        /// dataReceb. The time column is always an empty string and both coordinates are 0.
        /// </summary>
        public DataTable tableHistoricoVisitasNegativasDatasul(int codEmitente, DateTime dataIni, DateTime dataFim)
        {
            try
            {
                sql = "SELECT vi.dataReceb, vi.codEmitente, vi.codMotivo, ne.descricao, vi.observacao, '' as 'hora', 0, 0 " +
                        "FROM ldp_ld_mov_visita_negativa vi " +
                        "INNER JOIN ldp_ld_visita_negativa ne ON ne.codMotivo = vi.codMotivo " +
                        "WHERE vi.codRep=@codRep AND vi.dataReceb between @dataIni and @dataFim " + (codEmitente != 0 ? " and vi.codEmitente=" + codEmitente : " ") + " order by vi.dataReceb desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableHistoricoVisitasNegativas] " + e.Message);
            }
        }

        /// <summary>
        /// Returns orders placed in the period, shown as positive visits. 999 sits where the
        /// negative queries put the reason code, and two empty strings fill the reason and note.
        /// The order total, time and coordinates follow, giving nine columns instead of eight.
        /// </summary>
        public DataTable tableHistoricoVisitasPositivas(int codEmitente, DateTime dataIni, DateTime dataFim)
        {
            try
            {
                // "@dataFim" has no trailing space, so the text depends on the client part
                // starting with a space; both branches of the ternary do.
                sql = "SELECT pe.dataPedido, pe.codEmitente, 999,'', '', pe.valTotPedido, pe.horaPedido, ISNULL(pe.latitude,0), ISNULL(pe.longitude,0) FROM sfl_edi_pedido pe " +
		                "INNER JOIN [daldeno].[dbo].[ldp_repres] re on re.codRep = pe.codRep " +
	                    "WHERE re.codRep=@codRep AND dataPedido between @dataIni and @dataFim" + (codEmitente != 0 ? " and pe.codEmitente=" + codEmitente : " ");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);

                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableHistoricoVisitasPositivas] " + e.Message);
            }
        }

        public DataTable tableItem()
        {
            try
            {
                sql = "sp_sfl_item";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReaderSp(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableItem] " + e.Message);
            }
        }

        /// <summary>
        /// Returns every item with its description and an essence description. The left joins keep
        /// items with no extension row or no essence match, and ISNULL turns the missing
        /// description into ''.
        /// </summary>
        public DataTable tableItemDescricao()
        {
            try
            {
                sql = "select it.itCodigo, it.descItem, ISNULL(es.descricao,'') from ldp_item it " +
                        "left outer join ldp_ld_ext_item ex on ex.itCodigo = it.itCodigo " +
                        "left outer join ldp_ld_essencia es on es.codEssencia = ex.itCodigoSimilar";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableItemDescricao] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the full client record for the representative's valid, active clients or for one
        /// client. The columns are mostly unnamed expressions read by position, so inserting or
        /// moving a column shifts every later index.
        /// </summary>
        public DataTable tableClientes(int codEmitente)
        {
            try
            {
                // The CASE gives '3' when modalidadeAp is '8' and '2' for every other value, '1'
                // and '3' included. The self-join alias ma is the record whose nomeAbrev equals
                // the client's nomeMatriz. If any left-joined table holds several rows for one
                // client, that client appears once per combination.
                sql = "SELECT em.codEmitente, " +
		                "em.nomeEmit, " +
		                "em.nomeAbrev, " +
		                "em.cgc," +
		                "em.insEstadual, " +
		                "em.endereco , " +
		                "isnull(em.enderecoText,''), " +
		                "em.bairro ,"+
		                "em.cep, " +
		                "em.cidade,"+
		                "em.estado, " +
		                "isnull(em.telefone1,''), " +
		                "isnull(em.telefone2,''),"+
		                "isnull(em.email,''),"+
		                "(CASE WHEN (em.modalidadeAp = '1' OR em.modalidadeAp = '3') THEN '2' ELSE CASE WHEN (em.modalidadeAp = '8') THEN '3' ELSE '2' END  END)," +
		                "isnull(em.codCondPag,''), " +
		                "isnull(ma.codEmitente,0) as 'codMatriz'," +
		                "isnull(pe.percDesc,0),  " +
		                "isnull(ex.percDesc,0), " +
		                "isnull(em.crescimento,0),  "+
		                "isnull(ex.percVidaUtil,0), " +
		                "'N', " +
		                "'N', " +
		                "isnull(ex.indEdiNeogrid,''), "+
		                "isnull(ex.horaEnt1,''), " +
		                "isnull(ex.horaEnt2,''),"+
		                "0,"+
		                "0,"+
		                "isnull(ex.UnFatPadrao,''),"+
		                "'', " +
		                "isnull(ex.CanalVendaEsp,''), "+
		                "isnull(ex.SubCanalEsp,''), "+
		                "'',"+
		                "isnull(ma.codSuframa,''),"+
	                    "isnull(ma.observacoes,''),"+
	                    "isnull(ex.infoNfe,''),"+    
                        "ex.CodCanal, "+
                        "ex.CodRegiao, "+
                        "ex.CodArea, "+
                        "ex.CodSubCanal,"+
                        "ex.CodSetor,"+
                        "0,"+
                        "0,"+
                        "isnull(ma.nrDiasAtraso,0),"+
                        "isnull(em.indCreCli,0),"+
                        "isnull(ma.nomeAbrev,''),"+
                        "isnull(em.limCredito,0),"+
                        "isnull(em.limAdicional,0),"+
                        "isnull(em.indAbrangeAval,0),"+
                        "isnull(ex.InativoComercial,''),"+
                        "isnull(ve.codDia,0),"+
                        "isnull(ve.codPeriodicidade,0),"+
                        "isnull(em.indAbrangeAval,0),"+
                        "isnull(em.limCredito,0),"+
                        "isnull(em.limAdicional,0),"+
                        "em.nomeMatriz,"+
                        "isnull(sa.situacao,''), "+
                        "isnull(sa.status,''),"+
                        "isnull(at.descDia, ''),"+
                        "isnull(atpe.descPeriodicidade,'') "+
                        "FROM ldp_emitente em "+
			            "LEFT OUTER JOIN ldp_emitente ma on ma.nomeAbrev = em.nomeMatriz "+
			            "INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente " +
			            "LEFT OUTER JOIN ldp_ld_perc_desc_cliente pe on pe.codEmitente = em.codEmitente "+
                        "LEFT OUTER JOIN ldp_ld_visita_emitente ve on ve.codEmitente = em.codEmitente "+
                        "LEFT OUTER JOIN ldp_ld_dia_atendimento at on at.codDia = ve.codDia "+
                        "LEFT OUTER JOIN ldp_ld_periodicidade atpe on atpe.codPeriodicidade = ve.codPeriodicidade "+
                        "LEFT OUTER JOIN sfl_emitente_status sa on sa.codEmitente = em.codEmitente "+
		                "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);
                
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableClientes] " + e.Message);
            }
        }

        /// <summary>
        /// Returns basic address data for the listed client codes, or for all valid clients when
        /// the list is empty. A null list fails at Count before any query is built. When codRep is
        /// 0, "where 1=1" stands in so the appended "and" fragments still form valid SQL.
        /// </summary>
        public DataTable tableClientesBasico(List<int> clientes)
        {
            try
            {
                if (clientes.Count > 0)
                {
                    sql = "SELECT em.codEmitente, em.nomeEmit, em.nomeAbrev, em.endereco,  em.bairro, em.cep, em.cidade, em.estado  " +
                            "FROM ldp_emitente em " + (codRep != 0 ? " WHERE em.codRep=@codRep " : " where 1=1 ")
                                                    + retornaWhereCliente("em");
                    // Builds the IN list one code at a time and leaves it unclosed. Example: [10,
                    // 25] gives " and em.codEmitente in (10,25".
                    for (int i = 0; i < clientes.Count; i++)
                    {
                        if (i == 0)
                            sql += " and em.codEmitente in (" + Convert.ToString(clientes[i]);
                        else
                            sql += "," + Convert.ToString(clientes[i]);
                    }

                    // Closes the IN list, then appends the validity fragment a second time; the
                    // conditions are the same as the copy already in the WHERE clause.
                    sql += ") " + retornaWhereCliente("em");
                }
                else
                {
                    sql = "SELECT em.codEmitente,  em.nomeEmit, em.nomeAbrev, em.endereco, em.bairro, em.cep,  em.cidade, em.estado  " +
                            "FROM ldp_emitente em " + (codRep != 0 ? " WHERE em.codRep=@codRep " : " WHERE 1=1 ")
                                                    + retornaWhereCliente("em");
                }

                conexao = new Conexao();
                if (codRep != 0) conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableClientesBasico] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the credit fields per client for the valid portfolio or one client. It adds the
        /// head-office short name through the same nomeMatriz self-join used by tableClientes, and
        /// '' when there is no head office.
        /// </summary>
        public DataTable tableClientesLimiteCredito(int codEmitente)
        {
            try
            {
                sql = "SELECT em.codEmitente, isnull(em.indCreCli,0), isnull(ma.nomeAbrev,''), isnull(em.limCredito,0), isnull(em.limAdicional,0), isnull(em.indAbrangeAval,0) FROM ldp_emitente em " +
                        "INNER JOIN ldp_ext_emitente ex on ex.codEmitente = em.codEmitente " +
			            "LEFT OUTER JOIN ldp_emitente ma on ma.nomeAbrev = em.nomeMatriz " +
		                "WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableClientesLimiteCredito] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the credit limits and codes of every client whose nomeMatriz equals the given
        /// name. It is not limited to the representative and skips the validity filter.
        /// </summary>
        public DataTable tableMatrizCliente(string nomeMatriz)
        {
            try
            {
                sql = "SELECT limCredito, limAdicional, codEmitente FROM ldp_emitente WHERE nomeMatriz=@nomeMatriz ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@nomeMatriz", nomeMatriz);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableMatrizCliente] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the balance and species of every title of one client. Unlike tableTitulos, it
        /// has no representative, balance or species filter.
        /// </summary>
        public DataTable tableTituloCliente(int codEmitente)
        {
            try
            {
                sql = "SELECT vlSaldo, codEsp FROM ldp_titulo WHERE codEmitente=@codEmitente ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableTituloCliente] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the totals of the client's orders with codSitPed 1 and completo 'y'. Orders
        /// attach to the client through nomeAbrev, and codEmitente is bound as a parameter.
        /// </summary>
        public DataTable tablePedVendaCliente(int codEmitente)
        {
            try
            {
                sql = "SELECT vlTotPed FROM ldp_ped_venda pe INNER JOIN ldp_emitente em ON em.nomeAbrev = pe.nomeAbrev " +
                        "WHERE em.codEmitente=@codEmitente and pe.codSitPed=1 and pe.completo='y'";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tablePedVendaCliente] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the planned visits of the representative's clients with dataVisita between
        /// dataIni and dataFim inclusive. No validity filter is applied.
        /// </summary>
        public DataTable tableVisitaRoteiro(DateTime dataIni, DateTime dataFim)
        {
            try
            {
                sql = "SELECT vi.codEmitente, vi.dataVisita FROM sfl_visita_emitente vi INNER JOIN ldp_emitente em on em.codEmitente = vi.codEmitente " +
                        "WHERE em.codRep=@codRep and vi.dataVisita between @dataIni and @dataFim ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableVisitaRoteiro] " + e.Message);
            }
        }

        /// <summary>
        /// Calls the availability procedure with the representative, a manager-goal flag and the
        /// month.
        /// </summary>
        public DataTable tableDisponibilidade()
        {
            try
            {
                sql = "sp_sfl_item_disponibilidade";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                // getValidaMetaGerente returns false, so this flag is sent as 0.
                conexao.AdicionaParametro("@validaMetaGerente", getValidaMetaGerente() ? 1 : 0);
                // @periodo is day 1 of the current month.
                conexao.AdicionaParametro("@periodo", new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
                
                return conexao.ExecuteReaderSp(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableDisponibilidade] " + e.Message);
            }
        }

        /// <summary>
        /// Returns orders issued since day 1 of the month three months back. An order qualifies if
        /// it is in situation 3, or in situation 1 with a positive total and completo 'y'. Invoice
        /// data is optional through the left join.
        /// </summary>
        public DataTable tablePedido(int codEmitente)
        {
            try
            {
                // With +, a NULL nrNotaFis or serie makes the whole string NULL and ISNULL returns
                // ''. An order with several invoices appears once per invoice.
                sql = "SELECT pe.codEmitente, pe.vlTotPed, pe.nrPedido, ISNULL(nf.nrNotaFis + '-' + nf.serie,'') as 'nrNotaFis', " +
                        "ISNULL(nf.vlTotNota,0) as 'vlTotNota', ISNULL(nf.dtEmisNota,'') as 'dtEmisNota', ISNULL(pe.observacoes,'') as 'obs', ISNULL(pe.dtEmissao,'') " +
                        "FROM ldp_ped_venda pe " +
	                    "INNER JOIN ldp_emitente em on em.codEmitente = pe.codEmitente " +
	                    "INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente " +
	                    "LEFT OUTER JOIN ldp_nota_fiscal nf on nf.nrPedcli = pe.nrPedcli " +
                        "WHERE pe.dtEmissao >= @dataIni AND (pe.codSitPed=3 OR (pe.codSitPed=1 and pe.vlTotPed > 0 and pe.completo='y')) " +
	                    "AND em.codRep=@codRep " + (codEmitente != 0 ? "and em.codEmitente=" + codEmitente : " ") + " order by nf.dtEmisNota desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                // Example: on 20/05, AddMonths(-3) gives 20/02, so @dataIni is 01/02 and the
                // window runs from February through the current day.
                conexao.AdicionaParametro("@dataIni", new DateTime(DateTime.Now.AddMonths(-3).Year, DateTime.Now.AddMonths(-3).Month, 1));

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tablePedido] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the item lines of the orders selected by the same date and situation rules as
        /// tablePedido. Unit prices are derived as total over quantity.
        /// </summary>
        public DataTable tableItemPedido(int codEmitente)
        {
            try
            {
                // When no invoice line matches, inf.vlTotItem / inf.qtFaturada is NULL and ISNULL
                // gives 0. Example with decimal columns: vlTotIt 150.00 over qtPedida 4 gives
                // precoImplant 37.5000 after CONVERT to decimal(14,4).
                sql = "SELECT ve.nrPedido, it.itCodigo, it.qtPedida, ISNULL(CONVERT(decimal(14,4),(it.vlTotIt / it.qtPedida)),0) as 'precoImplant', it.codSitItem, ISNULL(inf.qtFaturada,0), " +
	                    "ISNULL(CONVERT(decimal(14,4),(inf.vlTotItem / inf.qtFaturada)),0) as 'preco' " +
                        "FROM ldp_ped_item it " +
	                    "INNER JOIN ldp_ped_venda ve on ve.nrPedcli = it.nrPedcli " +
	                    "INNER JOIN ldp_emitente em on em.codEmitente = ve.codEmitente " +
	                    "INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente " +
	                    "LEFT OUTER JOIN ldp_it_nota_fiscal inf on inf.nrPedcli = it.nrPedcli and inf.itCodigo = it.itCodigo " +
                        "WHERE ve.dtEmissao >= @dataIni AND (ve.codSitPed=3 OR (ve.codSitPed=1 and ve.vlTotPed > 0 and ve.completo='y')) " +
                        "AND em.codRep=@codRep " + (codEmitente != 0 ? "and em.codEmitente=" + codEmitente : " ");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", new DateTime(DateTime.Now.AddMonths(-3).Year, DateTime.Now.AddMonths(-3).Month, 1));

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableItemPedido] " + e.Message);
            }
        }

        /// <summary>
        /// Returns client returns for the representative since day 1 of the month three months
        /// back. Each return is matched to its invoice by establishment, series and number, then to
        /// its order through the invoice's nrPedcli.
        /// </summary>
        public DataTable tableDevolucao()
        {
            try
            {
                // Taken once, so the year and month used for @dataIni come from the same instant.
                DateTime data = DateTime.Now.AddMonths(-3);

                sql = "SELECT ve.nrPedido, '', itCodigo, qtDevolvida, vlDevol, dtDevol, mo.descricao FROM ldp_devol_cli de " +
	                    "INNER JOIN ldp_emitente em on em.codEmitente = de.codEmitente " +
	                    "INNER JOIN ldp_motivo mo on mo.codMotivo = de.codigoRejei " +
	                    "INNER JOIN ldp_nota_fiscal nf on nf.codEstabel = de.codEstabel and nf.serie = de.serie and nf.nrNotaFis = de.nrNotaFis " +
	                    "INNER JOIN ldp_ped_venda ve on ve.nrPedcli = nf.nrPedcli " +
                        "WHERE de.dtDevol >= @dataIni and em.codRep = @codRep ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", new DateTime(data.Year, data.Month, 1));

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableDevolucao] " + e.Message);
            }
        }

        /// <summary>
        /// Returns GPS readings ordered by date and then time. A dataIni in year 1900 means no date
        /// range; a nonzero codRep or precisao narrows the rows in either branch.
        /// </summary>
        public DataTable tableGpsCoordenada(DateTime dataIni, DateTime dataFim, int precisao)
        {
            try
            {
                // The precision test differs between branches: strict "<" with a date range and
                // "<=" without one. Example: with precisao 50, a reading of exactly 50 is kept
                // only when there is no range.
                if (dataIni.Year != 1900)
                {
                    // codRep and precisao are written into the text as numbers; only the two dates
                    // are bound as parameters.
                    sql = "select codRep, CONVERT(DATE,data) as 'data',CONVERT(TIME,data) as 'hora'," +
                            "latitude, longitude, precisao from sfl_edi_coordenada  where " + (codRep != 0 ? " codRep=" + codRep + " and " : " ") +
                            " data between @dataIni and @dataFim " +
                            (precisao != 0 ? " and precisao < " + precisao : " ") + " order by CONVERT(DATE,data) asc, CONVERT(TIME,data) asc ";

                    conexao = new Conexao();
                    conexao.AdicionaParametro("@dataIni", dataIni);
                    // One day is added to the end so a date-only dataFim covers its whole day.
                    // BETWEEN is inclusive, so a reading at exactly the following midnight also
                    // matches. Example: dataFim 10/04 becomes 11/04 00:00.
                    conexao.AdicionaParametro("@dataFim", dataFim.AddDays(1));
                }
                else
                {
                    // Without a range and with codRep 0, readings of every representative are
                    // returned.
                    if (codRep == 0)
                        sql = "select codRep, CONVERT(DATE,data) as 'data',CONVERT(TIME,data) as 'hora'," +
                                "latitude, longitude, precisao from sfl_edi_coordenada " + (precisao != 0 ? " where precisao <= " + precisao + " " : " ")+
                                " order by CONVERT(DATE,data) asc, CONVERT(TIME,data) asc ";
                    else
                        sql = "select codRep, CONVERT(DATE,data) as 'data',CONVERT(TIME,data) as 'hora'," +
                                "latitude, longitude, precisao from sfl_edi_coordenada where codRep=" + codRep + " " +
                                (precisao != 0 ? " and precisao <= " + precisao + " " : " ") + " order by CONVERT(DATE,data) asc, CONVERT(TIME,data) asc ";

                    // No parameters are added in this branch, because neither query text refers to
                    // one.
                    conexao = new Conexao();
                }

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableGpsCoordenada] " + e.Message);
            }
        }

        /// <summary>
        /// Returns device events with date and time split, using the same year-1900 rule for "no
        /// range" and the same one-day extension of dataFim as tableGpsCoordenada.
        /// </summary>
        public DataTable tableGpsEvento(DateTime dataIni, DateTime dataFim)
        {
            try
            {
                if (dataIni.Year != 1900)
                {
                    sql = "select codRep, CONVERT(DATE, data) as 'data', CONVERT(TIME, data) as 'hora', origem, valor " +
                            "from sfl_edi_evento where " + (codRep != 0 ? " codRep=" + codRep + " and " : " ") + " data between @dataIni and @dataFim ";

                    conexao = new Conexao();
                    conexao.AdicionaParametro("@dataIni", dataIni);
                    conexao.AdicionaParametro("@dataFim", dataFim.AddDays(1));
                }
                else
                {
                    // Without a range, the WHERE clause exists only when codRep is nonzero;
                    // otherwise every event is returned.
                    sql = "select codRep, CONVERT(DATE, data) as 'data', " +
                            "CONVERT(TIME, data) as 'hora', origem, valor from sfl_edi_evento " + (codRep != 0 ? " where codRep=" + codRep + " " : " ");

                    conexao = new Conexao();
                }

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableGpsEvento] " + e.Message);
            }
        }

        /// <summary>
        /// Returns Brazilian cities in the representative's state. If the representative is not
        /// found, the subquery yields NULL, estado = NULL matches nothing, and the result is empty.
        /// </summary>
        public DataTable tableCadClientesCidades()
        {
            try
            {
                sql = "select cidade, estado from ldp_cidade where pais='BRASIL' and estado = (select estado from ldp_repres where ldp_repres.codRep = " + codRep + ")";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableCadClientesCidades] " + e.Message);
            }
        }

        /// <summary>
        /// Returns every sales channel except the three codes listed in the NOT IN clause.
        /// </summary>
        public DataTable tableCadClientesCanal()
        {
            try
            {
                sql = "SELECT codCanalVenda, descCanalVenda FROM ldp_ld_canal_venda " +
                        "WHERE codCanalVenda not in ('BARCOS', 'INDUSTRIA', 'OUTROS') ";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableCadClientesCanal] " + e.Message);
            }
        }

        /// <summary>
        /// Returns every subchannel with its channel code and description, with no filter.
        /// </summary>
        public DataTable tableCadClientesSubCanal()
        {
            try
            {
                sql = "SELECT codCanal, codSubCanal, descricao FROM ldp_ld_sub_canal_venda ";

                conexao = new Conexao();

                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[tableCadClientesSubCanal] " + e.Message);
            }
        }

        /// <summary>
        /// Runs the order validation procedure for one item and returns the first row's
        /// disponibilidade through the out parameter. Its banco and codRep parameters hide the
        /// fields of the same name, so the values passed here are used instead of the
        /// constructor's.
        /// </summary>
        public void validaPedidoLeapi008a(string banco, string codEstabel, string itCodigo, int  codRep, DateTime data, string nrPedidoCli, bool validaMetaGer, out decimal disponibilidade)
        {
            try
            {
                // An out parameter must be assigned before a normal return; it starts at 0 and is
                // replaced by the procedure's value.
                disponibilidade = 0;

                sql = "sp_sfl_valida_leapi008a";

                conexao = new Conexao();
                // Only the establishment code is trimmed; the other strings go to the procedure as
                // given.
                conexao.AdicionaParametro("@codEstabel", codEstabel.Trim());
                conexao.AdicionaParametro("@itCodigo", itCodigo);
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", data);
                conexao.AdicionaParametro("@pedCli", nrPedidoCli);
                conexao.AdicionaParametro("@valMetaGer", validaMetaGer);
                
                // If the procedure returns no rows, Rows[0] throws IndexOutOfRangeException. A
                // DBNull value makes Convert.ToDecimal throw InvalidCastException. Neither is a
                // ConexaoException, so both pass the catch unchanged.
                disponibilidade = Convert.ToDecimal(conexao.ExecuteReaderSp(sql, banco).Rows[0]["disponibilidade"]);

                
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[validaPedidoLeapi008a] " + e.Message);
            }
        }

        public bool getValidaMetaGerente()
        {
            return false;
        }

        /// <summary>
        /// Finds the manager by the most specific structure match first. It tries all five levels
        /// (canal, região, área, subcanal, setor), then drops setor, subcanal, área in turn, and
        /// finally matches on canal alone. Each scalar subquery must yield at most one row, or SQL
        /// Server raises an error. If no level matches, the scalar is DBNull and 0 is returned.
        /// </summary>
        public int getCodigoGerente()
        {
            try
            {
                // Each ISNULL pairs one subquery with the next, less specific fallback, so the
                // string must end with one closing parenthesis per ISNULL plus the one that closes
                // the outermost ISNULL. The canal-only subquery is the last fallback and is not
                // wrapped.
                sql = "select " +
                        "ISNULL((select g.codGerente from ldp_ld_dados_gerente_setor ge " +
		                        "inner join metas_repres_setor me on ge.CodCanal = me.CodCanal " +
			                        "and ge.CodRegiao = me.CodRegiao and ge.CodArea = me.CodArea " +
			                        "and ge.CodSubCanal = me.CodSubCanal and ge.CodSetor = me.CodSetor " +
		                        "inner join ldp_ld_gerente g on g.codGerente = ge.codGerente " +
		                        "where me.CodRep=@codRep),"+
		                        "ISNULL((select g.codGerente from ldp_ld_dados_gerente_setor ge " +
			                        "inner join metas_repres_setor me on ge.CodCanal = me.CodCanal " +
				                        "and ge.CodRegiao = me.CodRegiao and ge.CodArea = me.CodArea " +
				                        "and ge.CodSubCanal = me.CodSubCanal " +
			                        "inner join ldp_ld_gerente g on g.codGerente = ge.codGerente " +
			                        "where me.CodRep=@codRep)," +
			                        "ISNULL((select g.codGerente from ldp_ld_dados_gerente_setor ge " +
				                        "inner join metas_repres_setor me on ge.CodCanal = me.CodCanal " +
					                        "and ge.CodRegiao = me.CodRegiao and ge.CodArea = me.CodArea " +
				                        "inner join ldp_ld_gerente g on g.codGerente = ge.codGerente " +
				                        "where me.CodRep=@codRep)," +
				                        "ISNULL((select g.codGerente from ldp_ld_dados_gerente_setor ge " +
					                        "inner join metas_repres_setor me on ge.CodCanal = me.CodCanal " +
						                        "and ge.CodRegiao = me.CodRegiao " +
					                        "inner join ldp_ld_gerente g on g.codGerente = ge.codGerente " +
					                        "where me.CodRep=@codRep)," +
					                        "(select g.codGerente from ldp_ld_dados_gerente_setor ge " +
						                        "inner join metas_repres_setor me on ge.CodCanal = me.CodCanal " +
						                        "inner join ldp_ld_gerente g on g.codGerente = ge.codGerente " +
						                        "where me.CodRep=@codRep)" +
					                        ")" +
				                        ")" +
			                        ")" +
                                ")";



                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                // The DBNull test catches the no-match case. A null reference would fail that test
                // and reach Convert.ToInt32, which returns 0 for null.
                object codGerente = conexao.ExecuteScalar(sql, banco);
                return codGerente == DBNull.Value ? 0 : Convert.ToInt32(codGerente);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[getCodigoGerente] " + e.Message);
            }
        }

        /// <summary>
        /// Returns false when the representative's naoValidaMeta is 'S', or when the item is listed
        /// for the month and year of periodo; otherwise true. Its codRep and banco parameters hide
        /// the fields.
        /// </summary>
        public bool getValidaMetaEstoque(int codRep, string itCodigo, DateTime periodo, string banco)
        {
            try
            {
                // ISNULL makes a NULL flag read as 'N'. If the representative is not found there
                // is no row, Convert.ToString gives an empty string, and the method goes on to the
                // item check.
                sql = " select ISNULL(naoValidaMeta,'N') from ldp_ld_ext_repres where codRep=@codRep ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                // This lookup always runs against "daldeno", whatever banco was passed. The item
                // check below does use banco.
                if (Convert.ToString(conexao.ExecuteScalar(sql, "daldeno")).Equals("S"))
                {
                    return false;
                }

                // Comparing YEAR and MONTH on both sides makes any dtValidade in the same calendar
                // month count. Example: periodo 15/06 matches dtValidade 01/06 or 30/06, but not
                // 01/07.
                sql = "select * from ldp_ld_item_nao_trava_meta where YEAR(dtValidade)=YEAR(@periodo) and MONTH(dtValidade)=MONTH(@periodo) and itCodigo=@itCodigo  ";

                // A new Conexao is created so the @codRep parameter of the first lookup is not
                // sent with this query.
                conexao = new Conexao();
                conexao.AdicionaParametro("@itCodigo", itCodigo);
                conexao.AdicionaParametro("@periodo", periodo);

                // Only the row count matters; one or more rows means the item is exempt for that
                // month.
                if (conexao.ExecuteReader(sql, banco).Rows.Count > 0)
                {
                    return false;
                }

                return true;
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[getValidaMetaEstoque] " + e.Message);
            }
        }

        /// <summary>
        /// Returns the client's approved minimum value if one is still valid. Otherwise it returns
        /// the minimum-order rule that fits the client's structure, or 0 when neither exists.
        /// </summary>
        public decimal getValorPedidoMinimoCliente(int codEmitente)
        {
            try
            {

                // In the rule table, a zero region, area, subchannel or sector code acts as a
                // wildcard, but the channel must always match. Example: a rule with the client's
                // channel and codRegiao 0 applies in every region. TOP 1 without ORDER BY takes
                // whichever matching row the server returns first.
                sql = " select ISNULL((select TOP 1 av.valorLiberado " +
			                    "from ldp_emitente em " +
				                    "inner join ldp_ld_pedido_min_aprov av on av.codEmitente = em.codEmitente " +
				                    "inner join ldp_ext_emitente ex on ex.codEmitente = em.codEmitente " +
			                    "where em.codEmitente=@codEmitente and av.dtValidade > GETDATE() - 1), " +

		                    "ISNULL((select TOP 1 pe.vlPedidoMinimo from ldp_ld_pedido_minimo pe " +
				                    "inner join ldp_ext_emitente ex on ex.CodCanal = pe.CodCanal " +
				                    "and (ex.CodRegiao = pe.CodRegiao or pe.codRegiao=0) " +
				                    "and (ex.CodArea = pe.CodArea or pe.codArea=0) " +
				                    "and (ex.CodSubCanal = pe.CodSubCanal or pe.codSubCanal=0) " +
				                    "and (ex.CodSetor = pe.CodSetor or pe.codSetor=0) " +
				                    "where ex.CodEmitente=@codEmitente),0) " +
                            ")";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);

                // The ISNULL chain ends in 0, so the scalar is never NULL and always converts to a
                // number.
                return Convert.ToDecimal(conexao.ExecuteScalar(sql, banco));
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflMethods].[getValorPedidoMinimoCliente] " + e.Message);
            }
        }

        /// <summary>
        /// A client is valid when cgc is not empty, cgc differs from the client code written as
        /// text, identific is 1 or 3, and indCreCli is not 4. A null alias leaves the columns
        /// unqualified. When an alias is given, the zero-code text starts with "and" and no space.
        /// </summary>
        public string retornaWhereCliente(String aliasEmitente, int codEmitente){

             // se for igual a zero traz só os do vendedor, senã traz somente o cliente que ele passou
             if (codEmitente == 0)
                 return (aliasEmitente == null ? " and cgc != '' and cgc != CONVERT(VARCHAR,codEmitente) and (identific = 1 or identific = 3) and indCreCli != 4 " :
                 "and " + aliasEmitente + ".cgc != '' and " + aliasEmitente + ".cgc != CONVERT(VARCHAR," + aliasEmitente + ".codEmitente)  and (" + aliasEmitente + ".identific = 1 or " +
                 aliasEmitente + ".identific = 3) and " + aliasEmitente + ".indCreCli != 4 "  );
             else
                 return aliasEmitente == null ? " and codEmitente=" +codEmitente : " and " + aliasEmitente + ".codEmitente=" + codEmitente;
        }

        /// <summary>
        /// Same split as the two-argument overload. The portfolio branch also requires
        /// aliasExtEmitente.inativoComercial = '0', so aliasExtEmitente must be the alias of the ldp_ext_emitente join.
        /// A specific client skips both the validity and the inactivity checks. Example:
        /// codEmitente 1234 with alias "em" yields " and em.codEmitente=1234".
        /// </summary>
        public String retornaWhereCliente(String aliasEmitente, string aliasExtEmitente, int codEmitente)
        {
            // se for igual a zero traz só os do vendedor, senã traz somente o cliente que ele passou
            if (codEmitente == 0)
                return " and " + aliasEmitente + ".cgc != ''  and " + aliasEmitente + ".cgc != CONVERT(VARCHAR," + aliasEmitente + ".codEmitente)  and (" + aliasEmitente + ".identific = 1 or " +
                aliasEmitente + ".identific = 3) and " + aliasEmitente + ".indCreCli != 4 and " + aliasExtEmitente + ".inativoComercial='0'";
            else
                return " and " + aliasEmitente + ".codEmitente=" + codEmitente;
        }

        /// <summary>
        /// Validity filter only, with no single-client case and no inactivity check. Used where
        /// ldp_ext_emitente is not joined, or where only the main client alias is wanted. When
        /// aliasEmitente is not null the result starts with "and" and no space.
        /// </summary>
        public String retornaWhereCliente(String aliasEmitente)
        {
            // CONVERT(VARCHAR, ...) turns the code into text so it can be compared with cgc.
            // Example: client 1234 whose cgc is '1234' fails the test and is excluded.
            return (aliasEmitente == null ? " and cgc != '' and cgc != CONVERT(VARCHAR,codEmitente) and (identific = 1 or identific = 3) and indCreCli != 4 " :
                "and " + aliasEmitente + ".cgc != ''  and " + aliasEmitente + ".cgc != CONVERT(VARCHAR," + aliasEmitente + ".codEmitente)  and (" + aliasEmitente + ".identific = 1 or " +
                aliasEmitente + ".identific = 3) and " + aliasEmitente + ".indCreCli != 4 ");

        }

        /// <summary>
        /// Validity filter plus aliasExtEmitente.inativoComercial='0'. Callers must join ldp_ext_emitente
        /// under the alias passed as aliasExtEmitente.
        /// </summary>
        public String retornaWhereCliente(String aliasEmitente, string aliasExtEmitente)
        {
            // Both aliases are inserted as given, so each must name a table in the caller's FROM
            // clause or the server rejects the statement.
            return " and " + aliasEmitente + ".cgc != ''  and " + aliasEmitente + ".cgc != CONVERT(VARCHAR," + aliasEmitente + ".codEmitente)  and (" +
                aliasEmitente + ".identific = 1 or " + aliasEmitente + ".identific = 3) and " + aliasEmitente + ".indCreCli != 4 and " + aliasExtEmitente + ".inativoComercial='0'";

        }
    }
}
