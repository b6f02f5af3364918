using System;
using Daldeno.Util;
using System.Data.SqlClient;

namespace Daldeno.Business
{
    using System;

    /*
        TbpMethods expõe métodos que lidam diretamente com o banco de dados
    */
    public class TbpMethods
    {
        /// <summary>
        /// Upserts the fixed overhead for head office and regional branch, keyed by channel, region
        /// and validity start date, in both the SQL database and the ERP database.
        /// </summary>
        public void IncluirLdDespesaFixa(int codCanal, int codRegiao, DateTime dtIniValidade,
                                         decimal dfMatriz, decimal dfRegional, string banco)
        {
            var metodosUteis = new Conexao();
            var conexaoowner = new ConexaoProgress();
            var result = 0;
            using (var comum = new SqlConnection(metodosUteis.getStringConexao(banco)))
            {

                comum.Open();
                // The ERP connection opens only once the SQL connection is open, so a failure
                // there leaves no ERP connection behind. Only the bank name "daldeno" selects the
                // "ems2espe-write" ERP connection; any other name uses "ems2espe-write-cavalo".
                conexaoowner.AbreConexao(banco.Equals("daldeno") ? "ems2espe-write" : "ems2espe-write-cavalo");
                using (var tx = comum.BeginTransaction())
                {
                    using (var cmm = comum.CreateCommand())
                    {
                        cmm.Transaction = tx;
                        try
                        {
                            // decimal.ToString() follows the current culture, so a comma decimal
                            // separator is swapped for a dot to form a valid SQL number literal,
                            // e.g. 1234,56 becomes 1234.56.
                            cmm.CommandText = string.Format(
                             @"UPDATE ldp_ld_despesa_fixa SET DfMatriz={0},DfRegional={1}
                                            WHERE CodCanal={2} AND CodRegiao={3} AND DtIniValidade='{4}' ", dfMatriz.ToString().Replace(",", "."),
                             dfRegional.ToString().Replace(",", "."),codCanal.ToString(),codRegiao.ToString(),
                             Converte.getDataSql(dtIniValidade));

                            // Zero affected rows means no row exists for this channel, region and
                            // date, so one is inserted with the same values.
                            if (cmm.ExecuteNonQuery() == 0)
                            {
                                cmm.CommandText = string.Format(
                                    @"INSERT INTO ldp_ld_despesa_fixa (DtIniValidade,CodCanal,CodRegiao,DfMatriz,DfRegional)
                                            VALUES ('{4}',{2},{3},{0},{1})", dfMatriz.ToString().Replace(",", "."),
                                    dfRegional.ToString().Replace(",", "."),codCanal.ToString(),
                                             codRegiao.ToString(),
                             Converte.getDataSql(dtIniValidade));
                                cmm.ExecuteNonQuery();
                            }
                            // The ERP statement formats the date with getDataProgress rather than
                            // getDataSql, because each database gets its own date text.
                            var sql = string.Format(
                                @"update pub.[ld-despesa-fixa] set [df-matriz]={0}, [df-regional]={1} 
                            where [cod-canal]={2} and [cod-regiao]={3} and [dt-ini-validade]='{4}'", dfMatriz.ToString().Replace(",", "."),
                             dfRegional.ToString().Replace(",", "."),codCanal.ToString(),codRegiao.ToString(),
                             Converte.getDataProgress(dtIniValidade));
                            result = conexaoowner.ExecuteWriting(sql);
                            // Zero rows updated in the ERP table leads to an insert there,
                            // mirroring the SQL database step.
                            if (result == 0)
                            {
                                sql = string.Format(
                                    @"INSERT INTO pub.[ld-despesa-fixa] ([Dt-Ini-Validade],[Cod-Canal],[Cod-Regiao],
                                    [Df-Matriz],[Df-Regional]) VALUES ('{4}',{2},{3},{0},{1})", dfMatriz.ToString().Replace(",", "."),
                             dfRegional.ToString().Replace(",", "."),codCanal.ToString(),codRegiao.ToString(),
                             Converte.getDataProgress(dtIniValidade));
                                conexaoowner.ExecuteWriting(sql);
                            }
                            // The SQL transaction is committed only after both ERP statements have
                            // returned, so the SQL changes stay uncommitted until then.
                            tx.Commit();
                        }
                        catch (Exception)
                        {
                            tx.Rollback();
                            throw;
                        }
                        finally
                        {
                            // The ERP connection is closed on every path, whether the commit
                            // succeeds or the rollback runs.
                            conexaoowner.FechaConexao();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Propriedade STATUS PROPOSTA
    /// </summary>
    public enum PropStatusProposta
    {
        ///<summary>
        ///<para>Proposta Criada</para>
        ///<para>Domínio = 0</para>
        ///</summary>
        PropostaCriada = 0,

        ///<summary>
        ///<para>Atendendo Fora da Rota</para>
        ///<para>Domínio = 1</para>
        ///</summary>
        AtendendoForaRota = 1,

        ///<summary>
        ///<para>Não Atendeu Ligação</para>
        ///<para>Domínio = 2</para>
        ///</summary>
        NaoAtendeuLigacao = 2,

        ///<summary>
        ///<para>Em Negociação</para>
        ///<para>Domínio = 3</para>
        ///</summary>
        EmNegociacao = 3,

        ///<summary>
        ///<para>Aguardando Pedido Comprador</para>
        ///<para>Domínio = 4</para>
        ///</summary>
        AguardandoPedidoComprador = 4,

        ///<summary>
        ///<para>Reagendamento</para>
        ///<para>Domínio = 5</para>
        ///</summary>
        Reagendamento = 5,

        ///<summary>
        ///<para>Pedido Efetivado</para>
        ///<para>Domínio = 6</para>
        ///</summary>
        PedidoEfetivado = 6,

        ///<summary>
        ///<para>Visita Negativa</para>
        ///<para>Domínio = 7</para>
        ///</summary>
        VisitaNegativa = 7
    }
}
