using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Daldeno.Stubs.SqlServer;
using Daldeno.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Daldeno.Tests
{
    /// <summary>
    /// O stand-in do SQL Server, iniciado uma vez por execução com os scripts de db/, e as linhas que os testes inserem
    /// </summary>
    public static class BancoTeste
    {
        static BancoTeste()
        {
            string raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "Daldeno.slnx")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd(Path.DirectorySeparatorChar));
            string schema = Path.Combine(raiz, "db", "schema.sql");
            int porta = Convert.ToInt32(new SqlConnectionStringBuilder(new Conexao().getStringConexao("daldeno")).DataSource.Split(',')[1]);
            Servidor.Inicia(porta, new[] { "daldeno=" + schema, "cavalo=" + schema, "pub=" + Path.Combine(raiz, "db", "erp.sql") });
        }

        /// <summary>
        /// Garante o stand-in iniciado
        /// </summary>
        public static void Inicia()
        {
        }

        /// <summary>
        /// Insere uma linha: pares nome da coluna, valor
        /// </summary>
        public static void Insere(string banco, string tabela, params object[] colunasValores)
        {
            List<string> colunas = new List<string>(), parametros = new List<string>();
            for (int i = 0; i < colunasValores.Length; i += 2)
            {
                colunas.Add("[" + colunasValores[i] + "]");
                parametros.Add("@p" + i);
            }
            Executa(banco, "INSERT INTO " + tabela + " (" + string.Join(",", colunas) + ") VALUES (" + string.Join(",", parametros) + ")", colunasValores);
        }

        /// <summary>
        /// Executa o comando com os valores de colunasValores como @p0, @p2, ... e retorna as linhas
        /// </summary>
        public static DataTable Executa(string banco, string sql, params object[] colunasValores)
        {
            SqlConnectionStringBuilder conexao = new SqlConnectionStringBuilder(new Conexao().getStringConexao("daldeno"));
            conexao.InitialCatalog = banco;
            using (SqlConnection con = new SqlConnection(conexao.ConnectionString))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand(sql, con);
                for (int i = 0; i + 1 < colunasValores.Length; i += 2)
                    cmd.Parameters.AddWithValue("@p" + i, colunasValores[i + 1] ?? DBNull.Value);
                DataTable table = new DataTable();
                table.Load(cmd.ExecuteReader());
                return table;
            }
        }
    }
}
