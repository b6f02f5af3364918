using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Daldeno.Util
{
    /// <summary>
    /// Acesso ao SQL Server: cada chamada abre e fecha a sua conexão, com os parâmetros adicionados antes
    /// </summary>
    public class Conexao
    {
        private List<SqlParameter> parametros = new List<SqlParameter>();

        /// <summary>
        /// Adiciona um parâmetro ao próximo comando; null é enviado como DBNull
        /// </summary>
        public void AdicionaParametro(string nome, object valor)
        {
            parametros.Add(new SqlParameter(nome, valor ?? DBNull.Value));
        }

        /// <summary>
        /// String de conexão com o nome do banco no arquivo de configuração
        /// </summary>
        public string getStringConexao(string banco)
        {
            return ConfigurationManager.ConnectionStrings[banco].ConnectionString;
        }

        public DataTable ExecuteReader(string sql, string banco)
        {
            return executa(sql, banco, CommandType.Text, leTabela);
        }

        public DataTable ExecuteReaderSp(string sp, string banco)
        {
            return executa(sp, banco, CommandType.StoredProcedure, leTabela);
        }

        public int ExecuteNonQuery(string sql, string banco)
        {
            return executa(sql, banco, CommandType.Text, cmd => cmd.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, string banco)
        {
            return executa(sql, banco, CommandType.Text, cmd => cmd.ExecuteScalar());
        }

        private static DataTable leTabela(SqlCommand cmd)
        {
            DataTable table = new DataTable();
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                table.Load(dr);
            }
            return table;
        }

        /// <summary>
        /// Abre a conexão do banco, roda o comando com os parâmetros e fecha; SqlException vira ConexaoException
        /// </summary>
        private T executa<T>(string sql, string banco, CommandType tipo, Func<SqlCommand, T> acao)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(getStringConexao(banco)))
                {
                    con.Open();
                    return acao(criaComando(con, sql, tipo));
                }
            }
            catch (SqlException e)
            {
                throw new ConexaoException(e.Message, e);
            }
        }

        private SqlCommand criaComando(SqlConnection con, string sql, CommandType tipo)
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            cmd.CommandType = tipo;
            foreach (SqlParameter p in parametros)
                cmd.Parameters.Add(((ICloneable)p).Clone());
            return cmd;
        }
    }
}
