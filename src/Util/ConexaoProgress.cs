using System.Configuration;
using System.Data.Odbc;

namespace Daldeno.Util
{
    /// <summary>
    /// Conexão ODBC com o banco do ERP (Progress), pelo nome da string de conexão na configuração
    /// </summary>
    public class ConexaoProgress
    {
        private OdbcConnection conexao;

        public void AbreConexao(string nome)
        {
            conexao = new OdbcConnection(ConfigurationManager.ConnectionStrings[nome].ConnectionString);
            conexao.Open();
        }

        /// <summary>
        /// Executa o comando e retorna as linhas afetadas
        /// </summary>
        public int ExecuteWriting(string sql)
        {
            using (OdbcCommand cmd = new OdbcCommand(sql, conexao))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public void FechaConexao()
        {
            conexao.Close();
        }
    }
}
