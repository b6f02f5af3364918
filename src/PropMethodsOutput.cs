/*
 * Reads sales-force data for one representative from SQL databases picked by name, and hands it
 * back as DataTables, strings or numbers. Most methods follow one path: they write a query into
 * the shared sql field, create a fresh Conexao, bind parameters (usually @codRep from the codRep
 * field) and run ExecuteReader, ExecuteScalar or ExecuteReaderSp on the given banco. Client
 * queries are narrowed by retornaWhereCliente, which appends a listing filter when codEmitente is
 * 0 and a single-client test otherwise. tableClienteInfoAdicionalFinanc builds its rows from
 * tableCredito and tableTitulos once per company database, and tableHistoricoVisitas merges three
 * visit queries into one sorted table. Most methods turn a ConexaoException into a plain Exception
 * whose message starts with a bracketed tag.
 */
using System;
using System.Linq;
using Daldeno.Util;
using System.Data;

namespace Daldeno.Business
{
    /// <summary>
    /// Holds one representative code and answers queries scoped to it. An instance holds no data
    /// between calls except the last query text and connection object, and every query method
    /// replaces both.
    /// </summary>
    public class PropMethodsOutput
    {
        /// <summary>
        /// Replaced by each query before parameters are added. Parameters bind to this object, so
        /// AdicionaParametro calls must follow the new Conexao and come before the Execute call
        /// that uses them.
        /// </summary>
        private Conexao conexao;
        /// <summary>
        /// Shared query text, overwritten by each method. Where one method calls another
        /// (tableClienteInfoAdicionalFinanc calls tableCredito), each query is run before the next
        /// helper overwrites this field.
        /// </summary>
        private String sql;
        public int codRep;

        /// <summary>
        /// Fixes the representative that later queries filter on.
        /// </summary>
        public PropMethodsOutput(int codRep)
        {
            this.codRep = codRep;
        }

        /// <summary>
        /// Leaves codRep at 0. This suits methods that take the representative or user as an
        /// argument, such as retornaTipoUsuario, eRepresentante and nomeGestor.
        /// </summary>
        public PropMethodsOutput()
        {
            
        }

        /// <summary>
        /// Looks up the user's AD name in three tables in a fixed order and stops at the first
        /// match: 1 for the manager table, 2 for the supervisor table, 3 for the representative
        /// extension table, 0 when none match. A user found in more than one table gets the lowest
        /// code, so reordering the checks changes the result.
        /// </summary>
        public int retornaTipoUsuario(String userName, String banco)
        {
            DataTable dt = new DataTable();
            try
            {
                // Only the row count matters here. The selected column is never read.
                sql = "select nomeGerente from prop_gerente where userAd=@userAd";

                conexao = new Conexao();
                conexao.AdicionaParametro("@userAd", userName);
                dt = conexao.ExecuteReader(sql,banco);

                // Any number of matching rows counts, so duplicate AD entries still give 1.
                if (dt.Rows.Count > 0)
                {
                    return 1;
                }
                else
                {
                    sql = "select nomeSupervisor from prop_supervisor where userAd=@userAd";

                    // A new Conexao is needed for each lookup so that the @userAd parameter is not
                    // added a second time to the previous connection.
                    conexao = new Conexao();
                    conexao.AdicionaParametro("@userAd", userName);
                    dt = conexao.ExecuteReader(sql,banco);

                    if (dt.Rows.Count > 0)
                    {
                        return 2;
                    }
                    else
                    {
                        // Third check, against ldp_ld_ext_repres. This is the table tableHistorico
                        // and tableListaVendedores join to link a representative code to its
                        // userAd.
                        sql = "select codRep from ldp_ld_ext_repres where userAd=@userAd";

                        conexao = new Conexao();
                        conexao.AdicionaParametro("@userAd", userName);
                        dt = conexao.ExecuteReader(sql,banco);

                        if (dt.Rows.Count > 0)
                        {
                            return 3;
                        }
                        else
                        {
                            // No table has the user, and the caller receives 0 rather than an
                            // exception.
                            return 0;
                        }
                    }
                }

            }
            catch (ConexaoException ex)
            {
                // Only the message of the ConexaoException is kept. The new Exception carries no
                // inner exception.
                throw new Exception("[PropMethodsOutput].[retornaTipoUsuario] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the identity, contact and visit-schedule data of the representative's clients.
        /// With codEmitente 0 it returns every client that passes the listing filter, otherwise
        /// only that client.
        /// </summary>
        public DataTable tableClienteBasico(int codEmitente, String banco)
        {
            try
            {
                // ultPedido is the newest dtEmissao among the client's orders. The inner join on
                // ldp_ext_emitente drops clients without an extension row, and the left joins on
                // visit tables repeat a client once per matching visit row.
                sql = @"SELECT em.codEmitente, 
	                        em.nomeEmit, 
	                        em.cgc, 
	                        em.insEstadual, 
	                        em.nomeAbrev, 
	                        isnull(em.telefone1,'') as 'telefone1', 
	                        isnull(em.telefone2,'') as 'telefone2', 
                            isnull(em.email,'')  as 'email', 
	                        em.endereco,  
	                        em.bairro, 
	                        em.cep, 
	                        em.cidade, 
	                        em.estado, 
							isnull((select top 1 dtEmissao from ldp_ped_venda where codEmitente=em.codEmitente order by dtEmissao desc),'') 'ultPedido',
                            isnull(ex.horaAtendimento,'') as 'horario',
							isnull(at.descDia, '') as 'dia',
							isnull(atpe.descPeriodicidade,'') as 'periodc',
							em.nomeMatriz
                        FROM ldp_emitente em
		                INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
						LEFT OUTER JOIN ldp_ld_visita_emitente ve on ve.codEmitente = em.codEmitente
						LEFT OUTER JOIN ldp_ld_dia_atendimento at on at.codDia = ve.codDia
                        LEFT OUTER JOIN ldp_ld_periodicidade atpe on atpe.codPeriodicidade = ve.codPeriodicidade
		                WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                // The three-argument retornaWhereCliente adds no parameters of its own, so @codRep
                // is the only one the query needs. A client code is inlined as an integer.
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableClienteBasico] " + ex.Message);
            }
        }

        /// <summary>
        /// Lists the proposals the representative recorded on one date, one row per proposal, with
        /// the client's contact, visit schedule, proposal totals and per-status details. No
        /// retornaWhereCliente filter is appended, so inactive or cgc-less clients appear when they
        /// have a proposal.
        /// </summary>
        public DataTable tableRotaClientesAtendidos(String banco, DateTime data)
        {
            try
            {
                // Status-dependent columns: 6 fills the order numbers from both company databases,
                // 7 fills the negative-visit reason and note, and any status other than 7 fills
                // obj, objC and mix. mix counts distinct items with a box quantity above zero. The
                // kg and value columns sum all of the proposal's items, qtdKg*precoUnitario giving
                // the value.
                sql = @"select	po.codEmitenteOrigem as 'codEmitente',
		                        em.cgc, 
		                        em.nomeAbrev,
		                        isnull((select top 1 ct.telefone from ldp_cont_emit ct where ct.codEmitente = em.codEmitente),'') as 'telefone',
		                        isnull((select top 1 ct.nome from ldp_cont_emit ct where ct.codEmitente = em.codEmitente),'') as 'contato',		
		                        st.status,
		                        0 as 'limiteCredito',
		                        em.nomeMicReg,
		                        em.cidade,
		                        em.estado,
		                        pe.descPeriodicidade as 'periodicidade',
		                        di.descDia as 'dia',
		                        isnull((select sum(qtdKg) from prop_item_sub_proposta where idProposta=po.idProposta),0) as 'kg proposta',
	                            isnull((select sum(qtdKg*precoUnitario) from prop_item_sub_proposta where idProposta=po.idProposta),0) as 'valor proposta',
		                        po.statusProposta as 'statusProposta',
		                        (CASE WHEN (po.statusProposta = 6) THEN ISNULL((select pe.nrPedidoEms from daldeno.dbo.ldp_w_ped_venda pe where pe.nrPedidoPalm = po.idProposta),0)
			                        ELSE '' END) as 'pedidoL',
		                        (CASE WHEN (po.statusProposta = 6) THEN ISNULL((select pe.nrPedidoEms from cavalo.dbo.ldp_w_ped_venda pe where pe.nrPedidoPalm = po.idProposta),0)
			                        ELSE '' END) as 'pedidoC',
		                        (CASE WHEN (po.statusProposta = 7) THEN ISNULL((select visn.descricao from daldeno.dbo.sfl_edi_visita_negativa vis1 
															                        inner join daldeno.dbo.ldp_ld_visita_negativa visn on visn.codMotivo = vis1.codMotivoNaoVenda where vis1.id = po.idProposta),'')
			                        ELSE '' END) as 'motVisNeg',
		                        (CASE WHEN (po.statusProposta = 7) THEN ISNULL((select obsAdicional from daldeno.dbo.sfl_edi_visita_negativa vis where vis.id = po.idProposta),'')
			                        ELSE '' END) as 'desVisNeg',
		                        (CASE WHEN (po.statusProposta != 7) THEN ISNULL((select ca.percObjDaldeno from prop_proposta_carac ca where ca.idProposta=po.idProposta),0)
			                        ELSE 0 END) as 'obj',
								(CASE WHEN (po.statusProposta != 7) THEN ISNULL((select ca.percObjCavalo from prop_proposta_carac ca where ca.idProposta=po.idProposta),0)
			                        ELSE 0 END) as 'objC',
			                    (CASE WHEN (po.statusProposta != 7) THEN isnull((select count(distinct itCodigo) from prop_item_sub_proposta where idProposta=po.idProposta and qtdCaixa > 0),0)
			                        ELSE 0 END)  as 'mix'
                        from prop_proposta po								 
                        inner join ldp_emitente em								 on em.codEmitente = po.codEmitenteOrigem
                        inner join ldp_ext_emitente ex							 on ex.CodEmitente = em.codEmitente
                        left outer join sfl_emitente_status st					     on st.codEmitente = em.codEmitente
                        left outer join ldp_ld_visita_emitente vi				 on vi.codEmitente = em.codEmitente
                        left outer join ldp_ld_dia_atendimento di				 on vi.codDia = di.codDia
                        left outer join ldp_ld_periodicidade pe					 on pe.codPeriodicidade = vi.codPeriodicidade
                        left outer join daldeno.dbo.ldp_w_ped_venda wpe		 on wpe.nrPedidoPalm = po.idProposta
                        left outer join cavalo.dbo.ldp_w_ped_venda pec			 on pec.nrPedidoPalm = po.idProposta
                        left outer join daldeno.dbo.sfl_edi_visita_negativa vis on vis.id = po.idProposta
                        where em.codRep=@codRep and po.dataProposta=@data";

                // @data is compared for equality with dataProposta, so the value is bound exactly
                // as the caller passed it.
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", data);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableRotaClientesAtendidos] " + ex.Message);
            }
        }
        
        /// <summary>
        /// Lists the clients scheduled for a visit on one date. Its column names and order match
        /// tableRotaClientesAtendidos, and it fills every proposal column with 0 or an empty
        /// string.
        /// </summary>
        public DataTable tableRotaClientes(String banco, DateTime data)
        {
            try
            {
                // The constant columns keep the same shape as the attended-clients query.
                // limiteCredito is 0 here as it is there.
                sql = @"select	vise.codEmitente as 'codEmitente',
		                    em.cgc, 
		                    em.nomeAbrev,
		                    isnull((select top 1 ct.telefone from ldp_cont_emit ct where ct.codEmitente = em.codEmitente),'') as 'telefone',
		                    isnull((select top 1 ct.nome from ldp_cont_emit ct where ct.codEmitente = em.codEmitente),'') as 'contato',		
		                    st.status,
		                    0 as 'limiteCredito',
		                    em.nomeMicReg,
		                    em.cidade,
		                    em.estado,
		                    pe.descPeriodicidade as 'periodicidade',
		                    di.descDia as 'dia',
		                    0 as 'kg proposta',
	                        0 as 'valor proposta',
		                    0 as 'statusProposta',
		                    ('') as 'pedidoL',
		                    ('') as 'pedidoC',
		                    ('') as 'motVisNeg',
		                    ('') as 'desVisNeg',
		                    0 as 'obj',
                            0 as 'objC',
                            0 as 'mix'
                    from sfl_visita_emitente vise								 
                    inner join ldp_emitente em								 on em.codEmitente = vise.codEmitente
                    inner join ldp_ext_emitente ex							 on ex.CodEmitente = em.codEmitente
                    left outer join sfl_emitente_status st					     on st.codEmitente = em.codEmitente
                    left outer join ldp_ld_visita_emitente vi				 on vi.codEmitente = em.codEmitente
                    left outer join ldp_ld_dia_atendimento di				 on vi.codDia = di.codDia
                    left outer join ldp_ld_periodicidade pe					 on pe.codPeriodicidade = vi.codPeriodicidade
                    where em.codRep=@codRep and vise.dataVisita=@data " + retornaWhereCliente("em", "ex");

                // The two-argument retornaWhereCliente also drops clients whose ldp_ext_emitente
                // row has inativoComercial other than '0'.
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", data);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableRotaClientes] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns paused proposal items for the representative that have a positive kg quantity
        /// and a validity later than this moment a day ago. Rows are ordered by validity and then
        /// client.
        /// </summary>
        public DataTable tableItensPropostaPausa(String banco)
        {
            try
            {
                // The item description is looked up first in the queried database's ldp_item, then
                // in the cavalo database's ldp_item, and is '' when neither has the item.
                sql = @"SELECT po.itCodigo, 
	                           ISNULL((select top 1 it.descItem from ldp_item it where it.itCodigo = po.itCodigo),
			                        ISNULL(((select top 1 it.descItem from cavalo.dbo.ldp_item it where it.itCodigo = po.itCodigo)),
			                        '')) as 'item',
	                           em.codEmitente,
	                           em.nomeAbrev, 
	                           po.qtdKg, 
	                           po.dtValidade 
                        FROM prop_item_sub_proposta_pause po
                        inner join ldp_emitente em on em.codEmitente = po.codEmitente
                        WHERE po.dtValidade > GETDATE()-1 
                        AND  po.qtdKg > 0 AND po.codRep=@codRep
                        order by po.dtValidade asc, em.codEmitente";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableItensPropostaPausa] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the history actions of one day for the representative given as the argument. The
        /// codRep field is not used.
        /// </summary>
        public DataTable tableHistorico(int codRep, DateTime data, String banco)
        {
            try
            {
                // CONVERT(DATE) strips the time from his.data, so all actions of that calendar day
                // match. Only actions whose usuario equals the representative's own userAd are
                // kept. Rows are in time order.
                sql = @"select his.acao, his.data, his.codEmitente from prop_historico his
                        inner join ldp_ld_ext_repres re on re.codRep = his.codRep
                        where CONVERT(DATE,his.data) = @data and re.codRep=@codRep
                        and his.usuario=re.userAd
                        order by his.data";

                conexao = new Conexao();
                // The method's codRep parameter hides the field of the same name, so this binds
                // the argument.
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", data);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableHistorico] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns active representatives (situacao=1) with e-mail, phone and AD user, sorted by
        /// name. The inner join drops representatives without an extension row.
        /// </summary>
        public DataTable tableListaVendedores(DateTime data, String banco)
        {
            try
            {
                // No parameters are bound, so the same list comes back for every instance.
                sql = @"select re.codRep, re.nome, re.eMail, re.telefone1, rex.userAd
                        from ldp_repres re 
                        inner join ldp_ld_ext_repres rex on rex.codRep = re.codRep
                        where re.situacao=1 order by re.nome ";

                conexao = new Conexao();
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableListaVendedores] " + ex.Message);
            }
        }

        /// <summary>
        /// A representative counts as such when its direct commission is above zero. Zero, a
        /// negative value or a null scalar (Convert.ToDecimal(null) gives 0) returns false.
        /// </summary>
        public Boolean eRepresentante(int codRep, String banco)
        {
            try
            {

                sql = @"select comisDireta from ldp_repres
                            where codRep=@codRep";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                // The codRep argument, not the field, fills @codRep.
                Decimal comissao = Convert.ToDecimal(conexao.ExecuteScalar(sql,banco));
                
                if (comissao > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoLog] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns only the first address of the representative's eMail column. A value such as
        /// "a@x;b@y" yields "a@x", and a null scalar gives an empty string.
        /// </summary>
        public String emailVendedor(int codRep, String banco)
        {
            try
            {

                sql = @"select top 1 eMail from ldp_repres where codRep=@codRep";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                // Convert.ToString turns a null scalar into "", and Split then returns an array
                // holding that one empty string, so index 0 does not fail.
                String email = Convert.ToString(conexao.ExecuteScalar(sql,banco)).Split(';')[0];
               
                return email;

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoLog] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the representative's name for the codRep argument, or "" when the scalar is
        /// null.
        /// </summary>
        public String nomeVendedor(int codRep, String banco)
        {
            try
            {

                sql = @"select top 1 nome from ldp_repres where codRep=@codRep";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);

                String nome = Convert.ToString(conexao.ExecuteScalar(sql,banco));
               
                return nome;

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoLog] " + ex.Message);
            }
        }

        /// <summary>
        /// Finds the display name of a supervisor or manager by AD user. The supervisor table is
        /// checked before the manager table, the reverse of retornaTipoUsuario, so a user in both
        /// gets the supervisor name.
        /// </summary>
        public String nomeGestor(String userAd, String banco)
        {
            try
            {

                // Only the first matching row's name is returned when there are several.
                sql = @"select nomeSupervisor from prop_supervisor where userAd=@userAd";

                conexao = new Conexao();
                conexao.AdicionaParametro("@userAd", userAd);
                DataTable dt = new DataTable();
                dt = conexao.ExecuteReader(sql,banco);

                if (dt.Rows.Count != 0)
                {
                    return dt.Rows[0]["nomeSupervisor"].ToString();
                }
                else
                {
                    // The connection is replaced so that @userAd is bound once on the new query.
                    sql = @"select nomeGerente from prop_gerente where userAd=@userAd";

                    conexao = new Conexao();
                    conexao.AdicionaParametro("@userAd", userAd);
                    dt = conexao.ExecuteReader(sql,banco);

                    if (dt.Rows.Count != 0)
                    {
                        return dt.Rows[0]["nomeGerente"].ToString();
                    }

                    // Neither table has the user, so the caller receives an empty string.
                    return String.Empty;
                }
             
                
            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoLog] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the naoValidaMeta flag of the representative as text. A null column becomes 'N'
        /// in SQL, while a missing row gives a null scalar, which Convert.ToString turns into "".
        /// </summary>
        public String vendedorNaoValidaMeta(int codRep, String banco)
        {
            try
            {

                sql = @"select ISNULL(naoValidaMeta,'N') from ldp_ld_ext_repres where codRep=@codRep";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
               
                // The flag's value is returned without change, so callers compare the text
                // themselves.
                return Convert.ToString(conexao.ExecuteScalar(sql,banco));

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[vendedorValidaMeta] " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as vendedorNaoValidaMeta for the validaMetaPorCanal column: 'N' for a null
        /// column, "" when the representative has no extension row.
        /// </summary>
        public String vendedorValidaMetaPorCanal(int codRep, String banco)
        {
            try
            {

                sql = @"select ISNULL(validaMetaPorCanal,'N') from ldp_ld_ext_repres where codRep=@codRep";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
               
                return Convert.ToString(conexao.ExecuteScalar(sql,banco));

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[vendedorValidaMeta] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first phone number of the representative, or "" when the scalar is null.
        /// </summary>
        public String telefoneVendedor(int codRep, String banco)
        {
            try
            {

                sql = @"select top 1 telefone1 from ldp_repres where codRep=@codRep";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
               
                return Convert.ToString(conexao.ExecuteScalar(sql,banco));

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoLog] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the kg-to-box multiplier of an item from its unit-conversion row. When no row
        /// exists the result is 1, so a caller that multiplies or divides by it leaves the value as
        /// it was.
        /// </summary>
        public decimal fatConvCx(string itCodigo, String banco)
        {
            DataTable dt = new DataTable();
            // A local sql variable is declared here, so the shared sql field keeps whatever the
            // previous method left in it.
            String sql = "select multiplicador from ldp_ld_fat_conv_un where itCodigo=@itCodigo and unPadrao='kg' and unConv='cx'";

            conexao = new Conexao();
            conexao.AdicionaParametro("@itCodigo", itCodigo);

            try
            {
                dt = conexao.ExecuteReader(sql,banco);
            }
            catch (ConexaoException)
            {
                // Unlike the other methods, the ConexaoException is rethrown as it is, with no
                // bracketed tag.
                throw;
            }

            // When several conversion rows match, the first row's multiplier is used.
            if (dt.Rows.Count > 0)
                return Convert.ToDecimal(dt.Rows[0][0]);
            else
                return 1;
        }

        /// <summary>
        /// Returns commercial settings of the representative's clients, or of one client when
        /// codEmitente is not 0: payment form, terms, channel codes, delivery hours, status,
        /// freight, logistics, credit indicator and both companies' discounts.
        /// </summary>
        public DataTable tableClienteInfoAdicional(int codEmitente, String banco)
        {
            try
            {
                // formapag maps modalidadeAp 8 to '3' and every other value, including 1 and 3, to
                // '2'. Frete and logística are always read from the daldeno tables with
                // codEmpresa 'daldeno', whichever database is queried. The discounts come from
                // both companies.
                sql = @"SELECT em.codEmitente,
		                    (CASE WHEN (em.modalidadeAp = '1' OR em.modalidadeAp = '3') THEN '2' ELSE CASE WHEN (em.modalidadeAp = '8') THEN '3' ELSE '2' END  END) as 'formapag',
		                    isnull(em.codCondPag,'') as 'condpagto', 
		                    isnull(ma.codEmitente,0) as 'nomeMatriz', 
		                    isnull(ex.percVidaUtil,0) as 'shelf', 
		                    'N' as 'paletizado', 
		                    'N' as 'compensado', 
		                    isnull(ex.indEdiNeogrid,'') as 'neogrid', 
		                    isnull(ex.UnFatPadrao,'') as 'fatpadrao',
		                    '' as 'caractecEntrega', 
		                    isnull(ex.CanalVendaEsp,'') as 'canalmkt', 
		                    isnull(ex.SubCanalEsp,'') as 'subcanalmkt', 
		                    '' as 'classeCliente',
		                    isnull(em.codSuframa,'') as 'suframa',
		                    isnull(em.observacoes,'') as 'obs',
		                    isnull(ex.infoNfe,'') as 'infonfe',
						    isnull(ex.horaEnt1,'') as 'horaEnt1', 
		                        isnull(ex.horaEnt2,'') as 'horaEnt2',
                            ex.CodCanal, 
                            ex.CodRegiao, 
                            ex.CodArea, 
                            ex.CodSubCanal,
                            ex.CodSetor,
                            isnull(sa.situacao,''), 
                            isnull(sa.status,''),
                            isnull((select TOp 1 frete from [daldeno].[dbo].[prop_dados_item_objetivo_frete] where codEmpresa='daldeno' and codEmitente=em.codEmitente),0) as 'frete',
                            isnull((select TOP 1 logistica from [daldeno].[dbo].[prop_dados_item_objetivo_logistica] where codEmpresa='daldeno' and codEmitente=em.codEmitente),0) as 'log',
							isnull(em.indCreCli,0) as 'indCredCli',
                            isnull(ds.percDesc,0) as 'percDescL',
							isnull(dsc.percDesc,0) as 'percDescC'
                        FROM ldp_emitente em
			            LEFT OUTER JOIN ldp_emitente ma on ma.nomeAbrev = em.nomeMatriz
			            INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
                        LEFT OUTER JOIN ldp_ld_visita_emitente ve on ve.codEmitente = em.codEmitente
                        LEFT OUTER JOIN sfl_emitente_status sa on sa.codEmitente = em.codEmitente
                        LEFT OUTER JOIN daldeno.dbo.ldp_ld_perc_desc_cliente ds on ds.codEmitente = em.codEmitente
						LEFT OUTER JOIN cavalo.dbo.ldp_ld_perc_desc_cliente dsc on dsc.codEmitente = em.codEmitente
		                WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                // The nomeMatriz column holds the head office's codEmitente found through
                // nomeAbrev, 0 when no client has that abbreviated name. The situacao and status
                // columns have no alias, so callers reach them by position.
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableClienteInfoAdicional] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns freight values per establishment for one company code and client. A null freight
        /// is read as 0.
        /// </summary>
        public DataTable tableInfoFrete(String codEmpresa, int codEmitente, String banco)
        {
            try
            {

                // No representative filter applies here, so any client code can be read.
                sql = @"select codEstabel, ISNULL(frete,0) from prop_dados_item_objetivo_frete 
                        where  codEmpresa=@codEmpresa and codEmitente=@codEmitente ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmpresa", codEmpresa);
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoFrete] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the logistics ranges of one company code and client, each with its range bounds,
        /// value and establishment.
        /// </summary>
        public DataTable tableInfoLog(String codEmpresa, int codEmitente, String banco)
        {
            try
            {

                // Rows come back in the order the database chooses, so a caller looking up a range
                // has to check faixaInicial and faixaFinal itself.
                sql = @"select faixaInicial, faixaFinal, logistica, codEstabel from prop_dados_item_objetivo_logistica
                        where codEmpresa=@codEmpresa and codEmitente=@codEmitente";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmpresa", codEmpresa);
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableInfoLog] " + ex.Message);
            }
        }

        /// <summary>
        /// Builds one summary row per company database, always in the order daldeno then cavalo.
        /// Each row combines discount, minimum order, payment terms, credit figures and titles
        /// split into overdue and not yet due. A company with no data for the client still gets a
        /// row filled with zeros and empty text.
        /// </summary>
        public DataTable tableClienteInfoAdicionalFinanc(int codEmitente)
        {
            try
            {

                // The two database names are both the banco passed to every query and the empresa
                // text written into each row. Their order sets the row order of the result.
                String[] bancos = { "daldeno", "cavalo" };

                decimal dispo = 0;
                decimal disponivelAdd = 0;
                decimal disponivelTotal = 0;
                decimal titAtraso = 0;
                decimal titAvencer = 0;
                decimal titTotal = 0;
                decimal descFinan = 0;
                decimal descAdd = 0;
                decimal descTotal = 0;
                String  condPagto = String.Empty;
                decimal pedMin = 0;

                // Column order has to match the argument order of ret.Rows.Add further down,
                // because rows are added by position.
                DataTable ret = new DataTable();
                ret.Columns.Add(new DataColumn("empresa", typeof(String)));
                ret.Columns.Add(new DataColumn("limiteDisponivel", typeof(decimal)));
                ret.Columns.Add(new DataColumn("limiteUtilizado", typeof(decimal)));
                ret.Columns.Add(new DataColumn("limiteTotal", typeof(decimal)));
                ret.Columns.Add(new DataColumn("titulosEmAtraso", typeof(decimal)));
                ret.Columns.Add(new DataColumn("titulosAVencer", typeof(decimal)));
                ret.Columns.Add(new DataColumn("titulosTotal", typeof(decimal)));
                ret.Columns.Add(new DataColumn("descontoFinan", typeof(decimal)));
                ret.Columns.Add(new DataColumn("descontoAdd", typeof(decimal)));
                ret.Columns.Add(new DataColumn("descontoTotal", typeof(decimal)));
                ret.Columns.Add(new DataColumn("condPagto", typeof(String)));
                ret.Columns.Add(new DataColumn("pedidoMinimo", typeof(decimal)));

                // Every accumulator is reset at the top of each company. This is needed because
                // the title sums are built with +=, and leftovers from daldeno would otherwise
                // leak into the cavalo row.
                foreach (String banco in bancos)
                {
                    dispo = 0;
                    disponivelAdd = 0;
                    disponivelTotal = 0;
                    titAtraso = 0;
                    titAvencer = 0;
                    titTotal = 0;
                    descFinan = 0;
                    descAdd = 0;
                    descTotal = 0;
                    condPagto = String.Empty;
                    pedMin = 0;

                    #region Desconto
                    // pedmin is the newest approved minimum still valid since a day ago. Without
                    // one it falls back to the general minimum whose channel matches the client
                    // and whose region, area, subchannel and sector either match or are 0. With
                    // neither it is 0.
                    sql = @"SELECT em.codEmitente,
                                    isnull(pe.percDesc,0) as 'percDesc',  
                                    isnull(ex.percDesc,0) as 'percDescAdd',
                                    isnull(em.crescimento,0) as 'cresc',
                                    isnull((select top 1 av.valorLiberado from ldp_ld_pedido_min_aprov av where av.codEmitente = em.codEmitente and av.dtValidade > GETDATE() - 1),
	                                    isnull((select top 1 pe.vlPedidoMinimo from ldp_ld_pedido_minimo pe
			                                    inner join ldp_ext_emitente ex1 on ex1.CodCanal = pe.CodCanal and (ex1.CodRegiao = pe.CodRegiao or pe.codRegiao=0) and (ex1.CodArea = pe.CodArea or pe.codArea=0)
					                                    and (ex1.CodSubCanal = pe.CodSubCanal or pe.codSubCanal=0) and (ex1.CodSetor = pe.CodSetor or pe.codSetor=0) where ex1.CodEmitente=em.codEmitente),0)) as 'pedmin',
                                    isnull(co.descricao,'') as 'condpagto'
                                    FROM ldp_emitente em
                                    INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
                                    LEFT OUTER JOIN ldp_ld_perc_desc_cliente pe on pe.codEmitente = em.codEmitente
                                    LEFT OUTER JOIN ldp_cond_pagto co on co.codCondPag = em.codCondPag
                                    WHERE em.codRep=@codRep  " + retornaWhereCliente("em", "ex", codEmitente);

                    conexao = new Conexao();
                    conexao.AdicionaParametro("@codRep", codRep);
                    DataTable dtDesconto = conexao.ExecuteReader(sql,banco); 

                    // Only the first row is read. With codEmitente 0 the query can return many
                    // clients, and all but the first are ignored for the discount, minimum and
                    // terms.
                    if(dtDesconto.Rows.Count > 0)
                    {
                        descFinan = Convert.ToDecimal(dtDesconto.Rows[0]["percDesc"]);
                        // The additional discount adds the client's extension discount and its
                        // growth figure. Example: 2 and 1.5 give descAdd 3.5, and with descFinan 4
                        // the total is 7.5.
                        descAdd = Convert.ToDecimal(dtDesconto.Rows[0]["percDescAdd"]) + Convert.ToDecimal(dtDesconto.Rows[0]["cresc"]);
                        descTotal = descFinan + descAdd;
                        pedMin = Convert.ToDecimal(dtDesconto.Rows[0]["pedmin"]);
                        condPagto = Convert.ToString(dtDesconto.Rows[0]["condpagto"]);
                    }

                    #endregion

                    #region Credito

                    // tableCredito runs its own queries on the same shared fields. This is allowed
                    // because the discount query above has already run.
                    DataTable dtCredito = tableCredito(codEmitente, banco);
                    if(dtCredito.Rows.Count > 0)
                    {
                        dispo = Convert.ToDecimal(dtCredito.Rows[0]["limiteDisponivel"]);
                        disponivelTotal = Convert.ToDecimal(dtCredito.Rows[0]["limiteCredito"]);
                        // limiteUtilizado receives the credit limit minus the available amount.
                        // Example: limit 10000 and available 6500 give 3500 used.
                        disponivelAdd = disponivelTotal - dispo;
                    }

                    #endregion

                    #region Titulos

                    // tableTitulos returns only open titles with a positive balance, excluding the
                    // AN species and reversed titles. Titles of every listed client are summed
                    // when codEmitente is 0.
                    DataTable dtTitulos = tableTitulos(codEmitente, banco);

                    foreach (DataRow dr in dtTitulos.Rows)
                    {
                        // Weekday distance from the due date to now. It is negative when the due
                        // date is earlier and positive when it is later.
                        int diasAposVenci = getDiferencaDiasUteis(Convert.ToDateTime(dr["dtVencimen"]), DateTime.Now);

                        // A title counts as overdue only when it fell due more than three weekdays
                        // ago. Due on a Friday and read the next Wednesday gives -3 and stays "to
                        // fall due", while Monday to Friday of the same week gives -4 and is
                        // overdue.
                        if (diasAposVenci < -3)
                        {
                            titAtraso = titAtraso + Convert.ToDecimal(dr["vlSaldo"]);
                        }
                        else
                        {
                            titAvencer = titAvencer + Convert.ToDecimal(dr["vlSaldo"]);
                        }
   
                    }

                    // Both sums come from the same rows, so the total equals the open balance of
                    // all titles read.
                    titTotal = titAvencer + titAtraso;

                    #endregion

                    // A row is added even when every query came back empty, so the result holds
                    // one row per database, with zeros and "".
                    ret.Rows.Add(banco, dispo, disponivelAdd, disponivelTotal, titAtraso, titAvencer, titTotal, descFinan, descAdd, descTotal, condPagto, pedMin);
                }

                return ret;

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableClienteInfoAdicionalFinanc] " + ex.Message);
            }
        }

        /// <summary>
        /// Computes credit limit and available amount per client in one database, one output row
        /// per client returned by tableCreditoLimite. The indCreCli code of each client selects the
        /// calculation. Codes outside 1 to 5 add no row, so the result can have fewer rows than
        /// clients.
        /// </summary>
        public DataTable tableCredito(int codEmitente, String banco)
        {
            int indCreCli = 0;
            int indAbrangeAval = 0;
            int codEmitFilho = 0;
            String codEmitenteMatriz = string.Empty;

            Decimal limCredito = 0;
            Decimal limAdicional = 0;
            Decimal limite = 0;
            Decimal vlTitTotalCliente = 0;
            Decimal vlPedVenda = 0;

            DataTable ret = new DataTable();
            ret.Columns.Add(new DataColumn("empresa", typeof(String)));
            ret.Columns.Add(new DataColumn("codEmitente", typeof(Int32)));
            ret.Columns.Add(new DataColumn("limiteCredito", typeof(Decimal)));
            ret.Columns.Add(new DataColumn("limiteDisponivel", typeof(Decimal)));

            // The argument codEmitente is passed on to tableCreditoLimite here and is then
            // reassigned from each row, so later lookups use the row's own client.
            foreach (DataRow linha in tableCreditoLimite(codEmitente, banco).Rows)
            {
                codEmitente = Convert.ToInt32(linha[0]);
                // This is the head office's abbreviated name, '' when no client matches the
                // nomeMatriz. It feeds the group lookup in tableCreditoMatriz.
                codEmitenteMatriz = Convert.ToString(linha[2]);

                indCreCli = Convert.ToInt32(linha[1]);
                limCredito = Convert.ToDecimal(linha[3]);
                limAdicional = Convert.ToDecimal(linha[4]);
                indAbrangeAval = Convert.ToInt32(linha[5]);

                // The sums are reset for each client. Without this a second client's available
                // amount would include the first client's titles and orders.
                limite = 0;
                vlTitTotalCliente = 0;
                vlPedVenda = 0;

                if (indCreCli == 1) ///Cliente considera limite de credito e titulos
                {
                    // With indAbrangeAval 2, every client sharing the head office name is summed:
                    // their limits, their titles and their open orders.
                    if (indAbrangeAval == 2) ///Mesma Matriz
                    {
                        // The head office row itself is included when its own nomeMatriz equals
                        // its nomeAbrev. The query matches only on nomeMatriz.
                        foreach (DataRow linhaMatriz in tableCreditoMatriz(codEmitenteMatriz, banco).Rows)
                        {
                            // The columns are limCredito and limAdicional of each emitente in the
                            // group, and they are accumulated into limite with their cents. A
                            // null limit counts as zero, as tableCreditoLimite reads it.
                            limite = limite + Convert.ToDecimal(linhaMatriz.IsNull(0) ? 0 : linhaMatriz[0]) + Convert.ToDecimal(linhaMatriz.IsNull(1) ? 0 : linhaMatriz[1]);
                            // Each group member's own code is used for its title and order
                            // lookups.
                            codEmitFilho = Convert.ToInt32(linhaMatriz[2]);

                            foreach (DataRow linhaTitulo in tableCreditoTitulo(codEmitFilho, banco).Rows)
                            {
                                // Titles of the AN species reduce the amount owed and all others
                                // increase it. Example: 3000 in titles and 500 of AN give 2500.
                                // Trim guards against padded species codes.
                                if (Convert.ToString(linhaTitulo[1]).Trim().Equals("AN"))
                                    vlTitTotalCliente=vlTitTotalCliente-Convert.ToDecimal(linhaTitulo[0]);
                                else
                                    vlTitTotalCliente=vlTitTotalCliente+Convert.ToDecimal(linhaTitulo[0]);
                            }

                            // Open orders (codSitPed 1, completo 'y') are summed as already
                            // committed against the limit.
                            foreach (DataRow linhaTitulo in tableCreditoPedVenda(codEmitFilho, banco).Rows)
                            {
                                vlPedVenda=vlPedVenda+Convert.ToDecimal(linhaTitulo[0]);
                            }
                        }
                    }
                    else
                    {
                        // Without the group setting, only the client's own limit and additional
                        // limit count.
                        limite = limite + limCredito + limAdicional;

                        foreach (DataRow linhaTitulo in tableCreditoTitulo(codEmitente, banco).Rows)
                        {
                            if (Convert.ToString(linhaTitulo[1]).Trim().Equals("AN"))
                                vlTitTotalCliente=vlTitTotalCliente-Convert.ToDecimal(linhaTitulo[0]);
                            else
                                vlTitTotalCliente=vlTitTotalCliente+Convert.ToDecimal(linhaTitulo[0]);
                        }

                        foreach (DataRow linhaTitulo in tableCreditoPedVenda(codEmitente, banco).Rows)
                        {
                            vlPedVenda=vlPedVenda+Convert.ToDecimal(linhaTitulo[0]);
                        }
                    }

                    // The available amount is never reported above the limit. Example: limit
                    // 10000, titles 1000 and AN 4000 give -3000 owed, and 13000 is reported as
                    // 10000.
                    if ((limite - vlTitTotalCliente - vlPedVenda) > limite)
                    {
                        ret.Rows.Add(banco, codEmitente, limite, limite);
                    }
                    else
                    {
                        // Example: limit 10000, net titles 2500 and orders 1000 give 6500
                        // available. The result can go below zero when debt exceeds the limit.
                        ret.Rows.Add(banco, codEmitente, limite, limite - vlTitTotalCliente - vlPedVenda);
                    }
                    
                }
                else if (indCreCli == 2) ///considera limte de credito e nao titulos
                {
                    // Code 2 reports 999999999.99 as both limit and available amount, with no
                    // title or order queries.
                    ret.Rows.Add(banco, codEmitente, 999999999.99, 999999999.99);
                }
                else if (indCreCli == 3) ///nao considera limite de credito nem titulos
                {
                    // Codes 3 and 4 report zero for both values.
                    ret.Rows.Add(banco, codEmitente, 0, 0);
                }
                else if (indCreCli == 4) ///cliente bloqueado
                {
                   ret.Rows.Add(banco, codEmitente, 0, 0);
                }
                else if (indCreCli == 5)
                {
                   // Code 5 reports 888888888.88 for both values.
                   ret.Rows.Add(banco, codEmitente, 888888888.88, 888888888.88);
                }
            } 

            // An empty table means no client matched or every client had an unhandled code.
            // tableClienteInfoAdicionalFinanc then keeps its zeros.
            return ret;
        }

        /// <summary>
        /// Returns per client the credit code, head office name, limits and group setting that
        /// tableCredito reads by position. Each nullable column is given a default so the Convert
        /// calls there receive numbers or text.
        /// </summary>
        private DataTable tableCreditoLimite(int codEmitente, String banco)
        {
            try
            {

                // Column positions 0 to 5 are relied on by tableCredito, so reordering the select
                // changes its results.
                sql = @"SELECT em.codEmitente, isnull(em.indCreCli,0), isnull(ma.nomeAbrev,''), isnull(em.limCredito,0), isnull(em.limAdicional,0), isnull(em.indAbrangeAval,0) FROM ldp_emitente em
                        INNER JOIN ldp_ext_emitente ex on ex.codEmitente = em.codEmitente
			            LEFT OUTER JOIN ldp_emitente ma on ma.nomeAbrev = em.nomeMatriz
		                WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableCreditoLimite] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the limits and codes of every client whose nomeMatriz equals the given name,
        /// regardless of representative.
        /// </summary>
        private DataTable tableCreditoMatriz(string nomeMatriz, String banco)
        {
            try
            {

                // Limits are not wrapped in isnull here, which is why tableCredito tests IsNull
                // before converting.
                sql = @"SELECT limCredito, limAdicional, codEmitente FROM ldp_emitente WHERE nomeMatriz=@nomeMatriz ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@nomeMatriz", nomeMatriz);
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableCreditoMatriz] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns every title balance and species code of one client. Unlike tableTitulos, it does
        /// not filter out AN, zero balances or reversed titles, so AN can be subtracted in
        /// tableCredito.
        /// </summary>
        private DataTable tableCreditoTitulo(int codEmitente, String banco)
        {
            try
            {

                sql = @"SELECT vlSaldo, codEsp FROM ldp_titulo WHERE codEmitente=@codEmitente ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableCreditoTitulo] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the totals of a client's open, complete orders. Orders are matched through the
        /// client's abbreviated name, not through its code.
        /// </summary>
        private DataTable tableCreditoPedVenda(int codEmitente, String banco)
        {
            try
            {

                sql = @"SELECT vlTotPed FROM ldp_ped_venda pe INNER JOIN ldp_emitente em ON em.nomeAbrev = pe.nomeAbrev
                        WHERE em.codEmitente=@codEmitente and pe.codSitPed=1 and pe.completo='y'";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableCreditoPedVenda] " + ex.Message);
            }
        }

        public DataTable tableTitulos(int codEmitente, String banco)
        {
            try
            {

                // Filters: representative's clients, species other than AN, positive balance, not
                // reversed. With codEmitente not 0 only that client remains. Column names are read
                // by tableClienteInfoAdicionalFinanc as dtVencimen and vlSaldo.
                sql = @"SELECT ti.codEstabel, ti.codEmitente, ti.codEsp, ti.serie, ti.nrdocto, ti.parcela, ti.dtEmissao, ti.dtVencimen, ti.vlOriginal, ti.vlSaldo FROM ldp_titulo ti
                        INNER JOIN ldp_emitente em ON em.codEmitente = ti.codEmitente
                        INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente
                        WHERE em.codRep=@codRep AND ti.codEsp != 'AN' AND vlSaldo > 0 AND estornado != 'S' " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableTitulos] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the establishments in the client's price tables that are also linked to the
        /// representative, ordered by the representative's padrao flag so the marked establishment
        /// sorts by that value.
        /// </summary>
        public DataTable tableEstabelec(int codEmitente, String banco)
        {
            try
            {
                // A client with several price tables in the same establishment yields that
                // establishment once per table.
                sql = @"SELECT tb.codEstabel, es.nome FROM ldp_ld_tab_pre_cliente tb
                    INNER JOIN ldp_emitente em on em.nomeAbrev = tb.nomeAbrev
                    INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
					INNER JOIN ldp_estabelecimento es ON es.codEstabel = tb.codEstabel 
					inner join ldp_ld_ext_repres_estab re on re.codEstabel = tb.codEstabel  
                        WHERE re.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente) + " order by re.padrao";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableEstabelec] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns each client's price table number per establishment, linked through the
        /// abbreviated name.
        /// </summary>
        public DataTable tableTabPreCliente(int codEmitente, String banco)
        {
            try
            {

                sql = @"SELECT em.codEmitente, tb.codEstabel, tb.nrTabPre FROM ldp_ld_tab_pre_cliente tb
                        INNER JOIN ldp_emitente em on em.nomeAbrev = tb.nomeAbrev
                        INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
                        WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableTabPreCliente] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the contacts of the representative's clients. Here em is the contact table and
        /// es the client, so retornaWhereCliente receives es.
        /// </summary>
        public DataTable tableContatos(int codEmitente, String banco)
        {
            try
            {

                sql = @"SELECT es.codEmitente, em.nome, em.area, em.cargo, em.telefone, em.ramalFax, em.eMail FROM ldp_cont_emit em
                        INNER JOIN ldp_emitente es ON es.codEmitente = em.codEmitente
                        INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = es.codEmitente 
                        WHERE es.codRep=@codRep " + retornaWhereCliente("es", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableContatos] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns every negative-visit reason sorted by description. Nothing is filtered by
        /// representative.
        /// </summary>
        public DataTable tableMotivoVisitaNegativa(String banco)
        {
            try
            {
                sql = @"SELECT codMotivo, descricao FROM ldp_ld_visita_negativa order by descricao asc ";

                conexao = new Conexao();
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableMotivoVisitaNegativa] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the delivery addresses of the representative's clients, linked through the
        /// abbreviated name. A client has one row per address.
        /// </summary>
        public DataTable tableEnderecoEntrega(int codEmitente, String banco)
        {
            try
            {

                sql = @"SELECT em.codEmitente, lo.codEntrega, lo.endereco, lo.enderecoText, lo.bairro, lo.cep, lo.cidade, lo.estado 
                        FROM ldp_loc_entr lo
                        INNER JOIN ldp_emitente em ON em.nomeAbrev = lo.nomeAbrev
                        INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente
                        WHERE em.codRep=@codRep " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql,banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableEnderecoEntrega] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the scheduled visits between two dates for the representative's active clients.
        /// </summary>
        public DataTable tableRoteiro(DateTime dataIni, DateTime dataFim, String banco)
        {
            try
            {

                // BETWEEN includes both ends. A dataFim with midnight time excludes visits stored
                // later that day when dataVisita holds a time.
                sql = @"SELECT vi.codEmitente, vi.dataVisita FROM sfl_visita_emitente vi 
                        INNER JOIN ldp_emitente em on em.codEmitente = vi.codEmitente
                        INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
                        WHERE em.codRep=@codRep and vi.dataVisita between @dataIni and @dataFim " + retornaWhereCliente("em", "ex");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableRoteiro] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns promotional prices still valid since a day ago for the representative's clients.
        /// </summary>
        public DataTable tablePrecoPromo(int codEmitente, String banco)
        {
            try
            {

                // The fifth column holds the same text '01/01/1900' in every row, and callers read
                // it by position.
                sql = @"SELECT po.codEstabel, em.codEmitente, po.itCodigo, po.precoPromocao, '01/01/1900',po.dtFimValid 
                        FROM ldp_ld_ext_emit_it_promo po
                        INNER JOIN ldp_emitente em ON em.codEmitente = po.codEmitente
                        INNER JOIN ldp_ext_emitente ex ON ex.codEmitente = em.codEmitente
                        WHERE em.codRep=@codRep AND po.dtFimValid > GETDATE()-1 " + retornaWhereCliente("em", "ex", codEmitente);

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tablePrecoPromo] " + ex.Message);
            }
        }

        /// <summary>
        /// Merges a client's visit history from the first day of dataIni's month up to now.
        /// Negative visits come from the app table and then from the Datasul table, and orders are
        /// added as positive visits. The result is sorted newest first.
        /// </summary>
        public DataTable tableHistoricoVisitas(int codEmitente, DateTime dataIni, String banco)
        {
            DataTable retorno = new DataTable();
            retorno.Columns.Add(new DataColumn("data", typeof(DateTime)));
            retorno.Columns.Add(new DataColumn("codEmitente", typeof(Int32)));
            retorno.Columns.Add(new DataColumn("codMotivoNaoVenda", typeof(Int32)));
            retorno.Columns.Add(new DataColumn("descricao", typeof(String)));
            retorno.Columns.Add(new DataColumn("obsAdicional", typeof(String)));
            retorno.Columns.Add(new DataColumn("hora", typeof(String)));

            // Only year and month of dataIni are used, so any day in a month gives the same start.
            foreach (DataRow row in tableHistoricoVisitasNegativas(codEmitente, new DateTime(dataIni.Year, dataIni.Month, 1), DateTime.Now, banco).Rows)
            {
                retorno.Rows.Add(Convert.ToDateTime(row[0]), Convert.ToInt32(row[1]),
                Convert.ToInt32(row[2]), Convert.ToString(row[3]), Convert.ToString(row[4]), Convert.ToString(row[5]));
            }

            foreach (DataRow row in tableHistoricoVisitasNegativasDatasul(codEmitente, new DateTime(dataIni.Year, dataIni.Month, 1), DateTime.Now, banco).Rows)
            {
                // A Datasul negative visit is added only when no row already has the same date and
                // client. App records therefore win over Datasul ones on the same day.
                if (retorno.Select(" data='" + Convert.ToDateTime(row[0]) + "' and codEmitente=" + Convert.ToInt32(row[1])).Count() == 0)
                    retorno.Rows.Add(Convert.ToDateTime(row[0]), Convert.ToInt32(row[1]),
                    Convert.ToInt32(row[2]), Convert.ToString(row[3]), Convert.ToString(row[4]), Convert.ToString(row[5]));
            }

            // Positive visits are added with no duplicate check, so a day can hold both a negative
            // visit and an order.
            foreach (DataRow row in tableHistoricoVisitasPositivas(codEmitente, new DateTime(dataIni.Year, dataIni.Month, 1), DateTime.Now, banco).Rows)
            {
                // The order total, formatted with "N" in the current culture, is put into
                // obsAdicional. codMotivoNaoVenda gets the query's constant 999 and descricao gets
                // ''.
                retorno.Rows.Add(Convert.ToDateTime(row[0]), Convert.ToInt32(row[1]),
                Convert.ToInt32(row[2]), Convert.ToString(row[3]), Convert.ToDecimal(row[5]).ToString("N"), Convert.ToString(row[6]));
            }

            // Sorting on date and then the hour text puts the newest first. The Datasul rows have
            // an empty hour and sort last within their date.
            retorno.DefaultView.Sort = "data DESC,hora DESC";
            retorno = retorno.DefaultView.ToTable();

            return retorno;
        }

        /// <summary>
        /// Returns negative visits from the app table, including coordinates, between two dates.
        /// Client 0 means every client of the representative.
        /// </summary>
        public DataTable tableHistoricoVisitasNegativas(int codEmitente, DateTime dataIni, DateTime dataFim, String banco)
        {
            try
            {
                // The client code is inlined as an integer only when it is not 0. The eight
                // columns are read by position in tableHistoricoVisitas, which uses the first six.
                sql = @"SELECT ne.data, ne.codEmitente, ne.codMotivoNaoVenda, vne.descricao, ne.obsAdicional, ne.hora, ISNULL(ne.latitude,0), ISNULL(ne.longitude,0) 
                        FROM sfl_edi_visita_negativa ne 
                        INNER JOIN ldp_ld_visita_negativa vne ON vne.codMotivo = ne.codMotivoNaoVenda
                        WHERE ne.codRep=@codRep AND ne.data between @dataIni and @dataFim " + (codEmitente != 0 ? " and ne.codEmitente=" + codEmitente : " ") + " order by ne.data desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableHistoricoVisitasNegativas] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns negative visits from the Datasul table in the same first six column positions as
        /// the app query. hora is '' for every row.
        /// </summary>
        public DataTable tableHistoricoVisitasNegativasDatasul(int codEmitente, DateTime dataIni, DateTime dataFim, String banco)
        {
            try
            {
                sql = @"SELECT vi.dataReceb, vi.codEmitente, vi.codMotivo, ne.descricao, vi.observacao, '' as 'hora' 
                        FROM ldp_ld_mov_visita_negativa vi
                        INNER JOIN ldp_ld_visita_negativa ne ON ne.codMotivo = vi.codMotivo
                        WHERE vi.codRep=@codRep AND vi.dataReceb between @dataIni and @dataFim " + (codEmitente != 0 ? " and vi.codEmitente=" + codEmitente : " ") + " order by vi.dataReceb desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableHistoricoVisitasNegativas] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns orders as positive visits between two dates. Positions 5 and 6 hold the order
        /// value and hour, which tableHistoricoVisitas reads.
        /// </summary>
        public DataTable tableHistoricoVisitasPositivas(int codEmitente, DateTime dataIni, DateTime dataFim, String banco)
        {
            try
            {

                // The representative is checked against ldp_repres in the daldeno database,
                // whichever banco runs the query.
                sql = @"SELECT pe.dataPedido, pe.codEmitente, 999,'', '', pe.valTotPedido, pe.horaPedido, ISNULL(pe.latitude,0), ISNULL(pe.longitude,0) FROM sfl_edi_pedido pe
		                INNER JOIN [daldeno].[dbo].[ldp_repres] re on re.codRep = pe.codRep
	                    WHERE re.codRep=@codRep AND dataPedido between @dataIni and @dataFim" + (codEmitente != 0 ? " and pe.codEmitente=" + codEmitente : " ");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@dataFim", dataFim);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableHistoricoVisitasPositivas] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the representative's orders from the first day of dataIni's month onward. Only
        /// orders with codSitPed 3 are kept, or with codSitPed 1 when complete and valued above
        /// zero. Each order has one row per matching invoice.
        /// </summary>
        public DataTable tablePedido(int codEmitente, DateTime dataIni, String banco)
        {
            try
            {
                // A missing invoice makes the number-series concatenation null, which ISNULL turns
                // into ''. Rows are ordered by invoice emission date, newest first.
                sql = @"SELECT pe.codEmitente, pe.vlTotPed, pe.nrPedido, ISNULL(nf.nrNotaFis + '-' + nf.serie,'') as 'nrNotaFis', 
                        ISNULL(nf.vlTotNota,0) as 'vlTotNota', ISNULL(nf.dtEmisNota,'') as 'dtEmisNota', ISNULL(pe.observacoes,'') as 'obs', ISNULL(pe.dtEmissao,'') 
                        FROM ldp_ped_venda pe
	                    INNER JOIN ldp_emitente em on em.codEmitente = pe.codEmitente
	                    INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
	                    LEFT OUTER JOIN ldp_nota_fiscal nf on nf.nrPedcli = pe.nrPedcli
                        WHERE pe.dtEmissao >= @dataIni AND (pe.codSitPed=3 OR (pe.codSitPed=1 and pe.vlTotPed > 0 and pe.completo='y'))
	                    AND em.codRep=@codRep " + (codEmitente != 0 ? "and em.codEmitente=" + codEmitente : " ") +
	                    " order by nf.dtEmisNota desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                // The month start is bound here, so any day of a month returns the whole month
                // onward.
                conexao.AdicionaParametro("@dataIni", new DateTime(dataIni.Year, dataIni.Month, 1));
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[tablePedido] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the items of the same orders tablePedido selects, each with its implanted unit
        /// price and, when invoiced, the quantity and unit price billed.
        /// </summary>
        public DataTable tableItemPedido(int codEmitente, DateTime dataIni, String banco)
        {
            try
            {
                // Unit prices are line totals divided by quantity, cast to decimal(14,4). Without
                // a matching invoice item the billed quantity and price come back as 0.
                sql = @"SELECT ve.nrPedido, it.itCodigo, it.qtPedida, ISNULL(CONVERT(decimal(14,4),(it.vlTotIt / it.qtPedida)),0) as 'precoImplant', it.codSitItem, ISNULL(inf.qtFaturada,0), 
	                    ISNULL(CONVERT(decimal(14,4),(inf.vlTotItem / inf.qtFaturada)),0) as 'preco' 
                        FROM ldp_ped_item it
	                    INNER JOIN ldp_ped_venda ve on ve.nrPedcli = it.nrPedcli
	                    INNER JOIN ldp_emitente em on em.codEmitente = ve.codEmitente
	                    INNER JOIN ldp_ext_emitente ex on ex.CodEmitente = em.codEmitente
	                    LEFT OUTER JOIN ldp_it_nota_fiscal inf on inf.nrPedcli = it.nrPedcli and inf.itCodigo = it.itCodigo
                        WHERE ve.dtEmissao >= @dataIni AND (ve.codSitPed=3 OR (ve.codSitPed=1 and ve.vlTotPed > 0 and ve.completo='y'))
                        AND em.codRep=@codRep " + (codEmitente != 0 ? "and em.codEmitente=" + codEmitente : " ");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataIni", new DateTime(dataIni.Year, dataIni.Month, 1));
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[tableItemPedido] " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the sp_prop_dados_item procedure with the representative and every argument as
        /// named parameters. The result set is whatever the procedure returns.
        /// </summary>
        public DataTable tableItem(int codEmitente, String codEstabel, String nrTabPre, String itCodigo, DateTime periodo, Boolean somenteHistorico, Boolean pesquisaPorEssencia, String codEssencia, String idProposta, Boolean propostaClonada, String banco)
        {
            try
            {

                sql = "sp_prop_dados_item";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                conexao.AdicionaParametro("@codEstabel", codEstabel);
                conexao.AdicionaParametro("@nrTabPre", nrTabPre);
                conexao.AdicionaParametro("@itCodigo", itCodigo);
                conexao.AdicionaParametro("@periodo", periodo);
                conexao.AdicionaParametro("@somenteHist", somenteHistorico);
                conexao.AdicionaParametro("@pesquisaPorEssencia", pesquisaPorEssencia);
                conexao.AdicionaParametro("@codEssencia", codEssencia);
                conexao.AdicionaParametro("@idProposta", idProposta);
                // propostaClonada is sent as the text "S" or "N", while the other Boolean
                // arguments are bound as booleans.
                conexao.AdicionaParametro("@propostaClonada", propostaClonada ? "S" : "N");
                return conexao.ExecuteReaderSp(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableItem] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the prices of the tables linked to the representative's clients. The banco
        /// argument chooses the database whose client and price-table links are joined.
        /// </summary>
        public DataTable tableItemPreco(String banco)
        {
            try
            {
                // Wraps the database name in brackets and doubles any closing bracket inside it.
                // "a]b" becomes "[a]]b]", and null becomes "[]".
                String bancoSql = "[" + (banco ?? String.Empty).Replace("]", "]]") + "]";

                // The GROUP BY collapses the duplicates that appear when several clients share one
                // price table. codEmpresa is grouped but not selected, so equal rows from two
                // companies can both appear.
                sql = "select po.nrTabPre, po.itCodigo, po.precoVenda, po.dtIniVal FROM "+bancoSql+@".dbo.ldp_emitente em 
	                        INNER JOIN "+bancoSql+@".dbo.ldp_ld_tab_pre_cliente tb on tb.nomeAbrev = em.nomeAbrev
	                        INNER JOIN prop_dados_item_preco po on po.nrTabPre = tb.nrTabPre
                        where em.codRep=@codRep
                        group by po.codEmpresa, po.nrTabPre, po.itCodigo, po.precoVenda, po.dtIniVal ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                // The query always runs on the daldeno database. The banco argument chooses only
                // which database's emitente and price-table links are joined, while
                // prop_dados_item_preco is read from daldeno.
                return conexao.ExecuteReader(sql, "daldeno");

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableItem] " + ex.Message);
            }
        }

        /// <summary>
        /// Runs sp_prop_dados_item_disp for one client, period and proposal.
        /// </summary>
        public DataTable tableItemDisp(DateTime periodo, int codEmitente, String idProposta, String banco)
        {
            try
            {

                sql = "sp_prop_dados_item_disp";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                // @validaMetaGerente is fixed to false for every call from here.
                conexao.AdicionaParametro("@validaMetaGerente", false);
                conexao.AdicionaParametro("@periodo", periodo);
                conexao.AdicionaParametro("@idProposta", idProposta);
                return conexao.ExecuteReaderSp(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[tableItem] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the client purchase history: quarter, last month, current month and last price
        /// per item and establishment. Client 0 returns every client of the representative.
        /// </summary>
        public DataTable tableItemHis(int codEmitente, String banco)
        {
            try
            {

                sql = @"SELECT codEstabel, codEmitente, itCodigo, qtdTrimestre, qtdMesAnterior, qtdMesAtual, ultPreco FROM sfl_historico_cliente 
                        WHERE codRep=@codRep " + (codEmitente != 0 ? " and codEmitente=" + codEmitente : " ");

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[tableItemHis] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns every item with its description and its essence description, '' when the item
        /// has no essence. No representative filter applies.
        /// </summary>
        public DataTable tableItemDescricao(String banco)
        {
            try
            {

                sql = @"select it.itCodigo, it.descItem, ISNULL(es.descricao,'') from ldp_item it
                        left outer join ldp_ld_ext_item ex on ex.itCodigo = it.itCodigo
                        left outer join ldp_ld_essencia es on es.codEssencia = ex.itCodigoSimilar";

                conexao = new Conexao();
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[tableItemDescricao] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the targets and actuals of each indicator for one company text, the
        /// representative and a period that must equal the stored value exactly.
        /// </summary>
        public DataTable tableIndicadores(DateTime periodo, String empresa, String banco)
        {
            try
            {
                sql = @"select indicador, meta, real from prop_dados_indicador_mes 
                            where empresa=@codEmpresa and codRep=@codRep and periodo=@periodo";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmpresa", empresa);
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@periodo", periodo);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethods].[tableIndicadores] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the origin client, status and sum of sub-proposal values of each proposal the
        /// representative made on one day.
        /// </summary>
        public DataTable tableIndicadoresDia(DateTime dia, String banco)
        {
            try
            {
                // The time of day is dropped so the equality with dataProposta matches a date-only
                // value.
                DateTime data = new DateTime(dia.Year,dia.Month,dia.Day);

                sql = @" select po.codEmitenteOrigem, po.statusProposta,
                ISNULL((select SUM(vlSubProposta) from prop_sub_proposta su where su.idProposta=po.idProposta),0) as 'total' 
                from prop_proposta po
                where po.dataProposta=@data and po.codRep=@codRep ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@data", data);
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[tableIndicadoresDia] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a client's proposals since the first day of dataIni's month, newest id first. It
        /// filters by origin client only, so proposals of every representative appear.
        /// </summary>
        public DataTable tableListaPropostaPorEmitente(int codEmitente, DateTime dataIni, String banco)
        {
            try
            {                
                // Order numbers from both company databases default to 0, and the negative-visit
                // reason and note default to ''. A proposal matched by several rows in a joined
                // table repeats.
                sql = @"select pr.idProposta as 'proposta', 
	                    pr.dataProposta as 'dataProposta',
	                    em.nomeAbrev as 'clienteDestino',
	                    ISNULL(dataValidade, '1900-01-01') as 'dataValidade',
	                    isnull((select sum(qtdKg) from prop_item_sub_proposta where idProposta=pr.idProposta),0) as 'kg Proposta',
	                    isnull((select sum(qtdKg*precoUnitario) from prop_item_sub_proposta where idProposta=pr.idProposta),0) as 'valor Proposta',
	                    statusProposta as 'statusProposta',
                        iSNULL(pe.nrPedidoEms,0) as 'pedidoDaldeno',
                        iSNULL(pec.nrPedidoEms,0) as 'pedidoCavalo',
                        ISNULL(visn.descricao,'') as 'codNegativa',
						ISNULL(vis.obsAdicional,'') as 'obs'
                        from prop_proposta pr
	                    left outer join ldp_emitente em on em.codEmitente = pr.codEmitenteDestino 
                        left outer join daldeno.dbo.ldp_w_ped_venda pe on pe.nrPedidoPalm = pr.idProposta
                        left outer join cavalo.dbo.ldp_w_ped_venda pec on pec.nrPedidoPalm = pr.idProposta
                        left outer join daldeno.dbo.sfl_edi_visita_negativa vis on vis.id = pr.idProposta
						left outer join daldeno.dbo.ldp_ld_visita_negativa visn on visn.codMotivo = vis.codMotivoNaoVenda
                        WHERE codEmitenteOrigem=@codEmitente AND dataProposta >= @dataIni
                        ORDER BY pr.idProposta DESC";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                conexao.AdicionaParametro("@dataIni", new DateTime(dataIni.Year, dataIni.Month, 1));
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[tableListaPropostaPorEmitente] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the origin clients of the representative's proposals whose validity date is the
        /// given day and whose status is 1 to 5.
        /// </summary>
        public DataTable getPropostasEmPauseDia(DateTime dataProposta, String banco)
        {
            try
            {
                DateTime data = new DateTime(dataProposta.Year,dataProposta.Month,dataProposta.Day);

                // The IN list is unordered in SQL, so statuses 1, 2, 3, 4 and 5 all match.
                sql = @" select codEmitenteOrigem from prop_proposta
                            where codRep=@codRep and dataValidade=@data and statusProposta in (4,1,3,5,2)  ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", data);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethods].[getPropostasEmPauseDia] " + ex.Message);
            }
        }

        /// <summary>
        /// Counts weekdays between two dates. Saturdays and Sundays are skipped and no holidays are
        /// known. The sign is negative when initialDate is the earlier date.
        /// </summary>
        public int getDiferencaDiasUteis(DateTime initialDate, DateTime finalDate)
        {
            int totalDias = 0;
            int diasUteis = 0;

            Boolean negativo = false;
            // Days is the whole-day part of the span, cut toward zero. A span of 2 days and 20
            // hours gives 2, and minus 4 days 10 hours gives -4.
            totalDias = initialDate.Subtract(finalDate).Days;

            if (totalDias < 0)
            {
                negativo = true;
                totalDias = totalDias * -1;
            }
                

            // The walk moves forward from the earlier of the two dates, so it covers the days
            // between them whichever comes first. Zero days skips the loop and returns 0.
            if (!negativo)
                initialDate = finalDate;
            // The start day is excluded and the end day counted. Example: Friday to next Wednesday
            // walks Saturday to Wednesday and finds 3 weekdays.
            for (int i = 1; i <= totalDias; i++)
            {
                initialDate = initialDate.AddDays(1);
                if (initialDate.DayOfWeek != DayOfWeek.Sunday && initialDate.DayOfWeek != DayOfWeek.Saturday)
                    diasUteis++;
            }

            // The sign restores which date came first. Monday to Friday of the same week with
            // Monday as initialDate gives -4.
            return negativo ? diasUteis * -1 : diasUteis;
        }

        /// <summary>
        /// Returns every column of one proposal, or no rows when the id is unknown.
        /// </summary>
        public DataTable getProposta(String idProposta, String banco)
        {
            try
            {
                sql = @" select * from prop_proposta where idProposta=@idProposta ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@idProposta", idProposta);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[getProposta] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the ideal and minimum targets for a client, company and the representative in
        /// the current month, as one row with objideal and objminimo.
        /// </summary>
        public DataTable getObjSubProposta(int codEmitente, String banco, String codEmpresa)
        {
            try
            {
                // Each target falls back in steps: the client's own row, then a generic row
                // (codEmitente 0) matching channel, region, area, subchannel and sector. Each
                // later step drops the last key (sector, then subchannel, area and region) down to
                // channel alone, and 0 comes last.
                sql = @"  select 
                            ISNULL((select TOP 1 objIdeal from prop_sub_proposta_carac where codEmitente=@codEmitente and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
	                            ISNULL((select TOP 1 objIdeal from prop_sub_proposta_carac po 
		                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
                                    and po.CodRegiao = me.CodRegiao and po.CodArea = me.CodArea
                                    and po.CodSubCanal = me.CodSubCanal and po.CodSetor = me.CodSetor
		                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
		                            ISNULL((select TOP 1 objIdeal from prop_sub_proposta_carac po 
			                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
			                            and po.CodRegiao = me.CodRegiao and po.CodArea = me.CodArea
			                            and po.CodSubCanal = me.CodSubCanal
			                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
			                            ISNULL((select TOP 1 objIdeal from prop_sub_proposta_carac po 
				                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
				                            and po.CodRegiao = me.CodRegiao and po.CodArea = me.CodArea
				                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
				                            ISNULL((select TOP 1 objIdeal from prop_sub_proposta_carac po 
					                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
					                            and po.CodRegiao = me.CodRegiao
					                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
					                            ISNULL((select TOP 1 objIdeal from prop_sub_proposta_carac po 
						                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
						                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),0
						                            )
					                            )
				                            )
			                            )
		                            )
                            ) as 'objideal',
                            ISNULL((select TOP 1 objMinimo from prop_sub_proposta_carac where codEmitente=@codEmitente and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
	                            ISNULL((select TOP 1 objMinimo from prop_sub_proposta_carac po 
		                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
                                    and po.CodRegiao = me.CodRegiao and po.CodArea = me.CodArea
                                    and po.CodSubCanal = me.CodSubCanal and po.CodSetor = me.CodSetor
		                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
		                            ISNULL((select TOP 1 objMinimo from prop_sub_proposta_carac po 
			                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
			                            and po.CodRegiao = me.CodRegiao and po.CodArea = me.CodArea
			                            and po.CodSubCanal = me.CodSubCanal
			                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
			                            ISNULL((select TOP 1 objMinimo from prop_sub_proposta_carac po 
				                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
				                            and po.CodRegiao = me.CodRegiao and po.CodArea = me.CodArea
				                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
				                            ISNULL((select TOP 1 objMinimo from prop_sub_proposta_carac po 
					                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
					                            and po.CodRegiao = me.CodRegiao
					                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),
					                            ISNULL((select TOP 1 objMinimo from prop_sub_proposta_carac po 
						                            inner join ldp_ext_emitente me on po.CodCanal = me.CodCanal
						                            where me.codEmitente=@codEmitente and po.codEmitente=0 and codEmpresa=@codEmpresa and codRep=@codRep and periodo=@periodo),0
						                            )
					                            )
				                            )
			                            )
		                            )
                            ) as 'objminimo'  ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codEmitente", codEmitente);
                conexao.AdicionaParametro("@codEmpresa", codEmpresa);
                conexao.AdicionaParametro("@codRep", codRep);
                // The period is the first day of the current month on the server clock, so callers
                // cannot ask for another month.
                conexao.AdicionaParametro("@periodo", new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[PropMethodsOutput].[getObjSubProposta] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns origin client and status of the representative's proposals for one day, newest
        /// id first, with the time of day removed before comparing.
        /// </summary>
        public DataTable getPropostaPorDiaStatus(DateTime Dataini, String banco)
        {
            try
            {
                DateTime dataIni = new DateTime(Dataini.Year, Dataini.Month, Dataini.Day);

                sql = @" select codEmitenteOrigem, statusProposta from prop_proposta
                                where codRep=@codRep and dataProposta=@dataIni order by idProposta desc ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@dataIni", dataIni);
                conexao.AdicionaParametro("@codRep", codRep);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[getProposta] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns every column of the sub-proposals of one proposal.
        /// </summary>
        public DataTable getSubProposta(String idProposta, String banco)
        {
            try
            {
                sql = @" select * from prop_sub_proposta where idProposta=@idProposta ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@idProposta", idProposta);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[getSubProposta] " + ex.Message);
            }
        }

        /// <summary>
        /// Returns every item row of one proposal's sub-proposals.
        /// </summary>
        public DataTable getItemSubProposta(String idProposta, String banco)
        {
            try
            {
                sql = @" select * from prop_item_sub_proposta where idProposta=@idProposta  ";

                conexao = new Conexao();
                conexao.AdicionaParametro("@idProposta", idProposta);
                return conexao.ExecuteReader(sql, banco);

            }
            catch (ConexaoException ex)
            {
                throw new Exception("[SflMethods].[getItemSubProposta] " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a text id from the representative and a timestamp. The parts are codRep padded to
        /// six digits, then year, month, day, hour, minute and second, then the hundredths of a
        /// second. The year prints as four digits. Milliseconds 7 give "00", 70 gives "07" and
        /// 123 gives "12", so ids within the same hundredth of a second come out equal. A codRep
        /// of 1000000 or more widens the id beyond six leading digits.
        /// </summary>
        public String getId(DateTime data)
        {
            // Example: codRep 42 starts the id with "000042", and a second value of 5 adds "05".
            return codRep.ToString("000000") + data.Year.ToString("00") + data.Month.ToString("00") + data.Day.ToString("00") + data.Hour.ToString("00") +
                data.Minute.ToString("00") + data.Second.ToString("00") + data.Millisecond.ToString("000").Substring(0, 2);
        }

        #region [Procedimentos Especificos]

        /// <summary>
        /// Listing filter without the ext-table test: cgc not empty, identific 1 or 3, indCreCli
        /// not 4. A null alias writes the columns unqualified.
        /// </summary>
        private String retornaWhereCliente(String aliasEmitente)
        {
            return aliasEmitente != null ? "and " + aliasEmitente+ ".cgc != '' and (" + aliasEmitente + ".identific = 1 or " + aliasEmitente + ".identific = 3) and " + aliasEmitente + ".indCreCli != 4 " : " and cgc != '' and (identific = 1 or identific = 3) and indCreCli != 4 ";
        }

        /// <summary>
        /// This overload also excludes clients whose cgc equals their own code written as text, and
        /// clients whose extension row has inativoComercial other than '0'. aliasExtEmitente must be the
        /// alias of the joined ldp_ext_emitente.
        /// </summary>
        private String retornaWhereCliente(String aliasEmitente, String aliasExtEmitente)
        {
            return " and " + aliasEmitente + ".cgc != '' and " + aliasEmitente + ".cgc !=CONVERT(VARCHAR," + aliasEmitente + ".codEmitente) and (" + aliasEmitente + ".identific = 1 or " + aliasEmitente + ".identific = 3) and " +
                aliasEmitente + ".indCreCli != 4 and "+aliasExtEmitente+".inativoComercial='0'";
        }

        /// <summary>
        /// Client 0 gives the listing filter, which also rejects a cgc equal to the client's own
        /// code as text. Any other value gives only a code equality, so a single client is returned
        /// even when it would fail the listing tests.
        /// </summary>
        private String retornaWhereCliente(String aliasEmitente, int codEmitente)
        {
            // A null alias writes the columns unqualified. The query must then have only one table
            // that owns cgc, identific, indCreCli and codEmitente.
            return codEmitente == 0 
                ? aliasEmitente != null ? "and " + aliasEmitente + ".cgc != '' and " + aliasEmitente + ".cgc !=CONVERT(VARCHAR," + aliasEmitente + ".codEmitente) and (" + aliasEmitente + ".identific = 1 or " + aliasEmitente + ".identific = 3) and " +
                aliasEmitente + ".indCreCli != 4 " : " and cgc != '' and cgc !=CONVERT(VARCHAR,codEmitente) and (identific = 1 or identific = 3) and indCreCli != 4 "
                : aliasEmitente != null ? " and " + aliasEmitente + ".codEmitente=" + codEmitente : " and codEmitente=" + codEmitente;
        }

        /// <summary>
        /// This follows the same zero rule as above. For a single client the inativoComercial test
        /// is also dropped, so aliasExtEmitente is used only when listing.
        /// </summary>
        private String retornaWhereCliente(String aliasEmitente, String aliasExtEmitente, int codEmitente)
        {
            return codEmitente == 0 
            ? " and " + aliasEmitente + ".cgc != '' and " + aliasEmitente + ".cgc !=CONVERT(VARCHAR," + aliasEmitente + ".codEmitente)  and (" + aliasEmitente + ".identific = 1 or " + aliasEmitente + ".identific = 3) and " +
            aliasEmitente + ".indCreCli != 4 and " + aliasExtEmitente + ".inativoComercial='0'"
            : " and " + aliasEmitente + ".codEmitente=" + codEmitente;
        }

        #endregion
    }
}
