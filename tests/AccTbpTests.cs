using System;
using System.Data;
using Daldeno.Business;
using Xunit;

namespace Daldeno.Tests
{
    /// <summary>
    /// Controle de acesso (AccMethods) e despesa fixa (TbpMethods) contra o stand-in
    /// </summary>
    public class AccTbpTests
    {
        private AccMethods acc = new AccMethods("daldeno");

        public AccTbpTests()
        {
            BancoTeste.Inicia();
        }

        /// <summary>
        /// Looks up the new code by filtering all permissions on the name and taking the first
        /// match, so each test uses names of its own. The name is placed in the filter unescaped,
        /// so a name containing an apostrophe would break the expression.
        /// </summary>
        private int novaPermissao(string nome, string obs)
        {
            acc.inserePermissao(nome, obs);
            DataTable todas = acc.selectPermissao();
            return Convert.ToInt32(todas.Select("nomePermissao='" + nome + "'")[0]["codPermissao"]);
        }

        [Fact]
        public void usuarios()
        {
            acc.insereUsuario("u-acc1", "Ana");
            DataTable u = acc.selectUsuario("u-acc1");
            Assert.Equal("Ana", u.Rows[0]["nomeUsuario"]);
            // Status comes back as a bool object, so it is compared with true rather than with 1.
            Assert.Equal(true, u.Rows[0]["status"]);

            acc.alterarUsuario("u-acc1", "Ana Maria", false);
            u = acc.selectUsuario("u-acc1");
            Assert.Equal("Ana Maria", u.Rows[0]["nomeUsuario"]);
            Assert.Equal(false, u.Rows[0]["status"]);
            Assert.Single(acc.selectUsuario().Select("codUsuario='u-acc1'"));

            acc.deleteUsuario("u-acc1");
            Assert.Equal(0, acc.selectUsuario("u-acc1").Rows.Count);
            Assert.Equal(0, acc.selectUsuario("desconhecido").Rows.Count);
        }

        [Fact]
        public void usuarioRepetidoDaErroDoMetodo()
        {
            acc.insereUsuario("u-acc2", "Bia");
            // Assert.Throws demands exactly System.Exception, not a subclass. The message must
            // carry the "[AccMethods].[insereUsuario] " prefix in front of the database error.
            Exception e = Assert.Throws<Exception>(() => acc.insereUsuario("u-acc2", "Bia"));
            Assert.StartsWith("[AccMethods].[insereUsuario] ", e.Message);
        }

        [Fact]
        public void permissoes()
        {
            int a = novaPermissao("perm-a", "obs a");
            int b = novaPermissao("perm-b", null);
            Assert.Equal("obs a", acc.selectPermissao(a).Rows[0]["obsPermissao"]);

            acc.alterarPermissao(a, "perm-a2", null);
            DataTable p = acc.selectPermissao(a);
            Assert.Equal("perm-a2", p.Rows[0]["nomePermissao"]);
            // Changing the note to null must store NULL, which a DataTable exposes as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, p.Rows[0]["obsPermissao"]);

            acc.deletePermissao(b);
            Assert.Equal(0, acc.selectPermissao(b).Rows.Count);
        }

        [Fact]
        public void modulos()
        {
            acc.insereModulo("m-acc1", "Vendas");
            acc.alterarModulo("m-acc1", "Vendas Web");
            Assert.Equal("Vendas Web", acc.selectModulo("m-acc1").Rows[0]["nomeModulo"]);
            Assert.Single(acc.selectModulo().Select("codModulo='m-acc1'"));
            acc.deleteModulo("m-acc1");
            Assert.Equal(0, acc.selectModulo("m-acc1").Rows.Count);
        }

        [Fact]
        public void vinculosDeUsuarioEModulo()
        {
            int a = novaPermissao("perm-v1", "");
            int b = novaPermissao("perm-v2", "");
            acc.insereUsuario("u-acc3", "Caio");
            acc.insereUsuarioPermissao("u-acc3", a);
            acc.insereModulo("m-acc2", "Compras");
            acc.insereModuloPermissao("m-acc2", b);

            Assert.Equal(a, Convert.ToInt32(acc.selectUsuarioPermissaoVinculado("u-acc3").Rows[0]["codPermissao"]));
            DataTable nao = acc.selectUsuarioPermissaoNaoVinculado("u-acc3");
            Assert.Empty(nao.Select("codPermissao=" + a));
            Assert.Single(nao.Select("codPermissao=" + b));
            // For a user with no links, the not-linked list must hold every permission, so both
            // counts are equal.
            Assert.Equal(acc.selectPermissao().Rows.Count, acc.selectUsuarioPermissaoNaoVinculado("ninguem").Rows.Count);

            Assert.Equal(b, Convert.ToInt32(acc.selectModuloPermissaoVinculado("m-acc2").Rows[0]["codPermissao"]));
            Assert.Single(acc.selectModuloPermissaoNaoVinculado("m-acc2").Select("codPermissao=" + a));
            Assert.Empty(acc.selectModuloPermissaoNaoVinculado("m-acc2").Select("codPermissao=" + b));

            acc.deleteUsuarioPermissao("u-acc3", a);
            acc.deleteModuloPermissao("m-acc2", b);
            Assert.Equal(0, acc.selectUsuarioPermissaoVinculado("u-acc3").Rows.Count);
            Assert.Equal(0, acc.selectModuloPermissaoVinculado("m-acc2").Rows.Count);
        }

        [Fact]
        public void despesaFixaInsereEDepoisAtualizaNosDoisBancos()
        {
            TbpMethods tbp = new TbpMethods();
            DateTime data = new DateTime(2026, 3, 1);
            tbp.IncluirLdDespesaFixa(11, 21, data, 1234.56m, 10m, "daldeno");
            // The second call with the same channel, region and date must update rather than add:
            // the checks expect one row holding 99.9 and 20.5.
            tbp.IncluirLdDespesaFixa(11, 21, data, 99.9m, 20.5m, "daldeno");

            DataTable sql = BancoTeste.Executa("daldeno", "SELECT DfMatriz, DfRegional, DtIniValidade FROM ldp_ld_despesa_fixa WHERE CodCanal=11 AND CodRegiao=21");
            Assert.Equal(1, sql.Rows.Count);
            Assert.Equal(99.9m, sql.Rows[0]["DfMatriz"]);
            Assert.Equal(data, sql.Rows[0]["DtIniValidade"]);
            DataTable erp = BancoTeste.Executa("pub", "SELECT [df-matriz], [df-regional], [dt-ini-validade] FROM [ld-despesa-fixa] WHERE [cod-canal]=11 AND [cod-regiao]=21");
            Assert.Equal(1, erp.Rows.Count);
            Assert.Equal(20.5m, erp.Rows[0]["df-regional"]);
            Assert.Equal(data, erp.Rows[0]["dt-ini-validade"]);

            // A call for "cavalo" writes to that database's table and to the same "pub" ERP table.
            // The ERP row is found by channel 12, which no other test uses.
            tbp.IncluirLdDespesaFixa(12, 21, data, 1234.56m, 0m, "cavalo");
            Assert.Equal(1234.56m, BancoTeste.Executa("cavalo", "SELECT DfMatriz FROM ldp_ld_despesa_fixa WHERE CodCanal=12").Rows[0][0]);
            Assert.Equal(1234.56m, BancoTeste.Executa("pub", "SELECT [df-matriz] FROM [ld-despesa-fixa] WHERE [cod-canal]=12").Rows[0][0]);
        }

        [Fact]
        public void despesaFixaDesfazNoSqlQuandoOErpFalha()
        {
            // Renaming the ERP table makes the ERP write fail. The finally block restores the name
            // even if the assertion fails, so later tests still find the table.
            BancoTeste.Executa("pub", "ALTER TABLE [ld-despesa-fixa] RENAME TO [ld-despesa-fixa-fora]");
            try
            {
                Assert.ThrowsAny<Exception>(() => new TbpMethods().IncluirLdDespesaFixa(13, 21, new DateTime(2026, 3, 1), 5m, 5m, "daldeno"));
            }
            finally
            {
                BancoTeste.Executa("pub", "ALTER TABLE [ld-despesa-fixa-fora] RENAME TO [ld-despesa-fixa]");
            }
            // No row for channel 13 may remain in "daldeno", which shows that the SQL insert was
            // rolled back after the ERP failure.
            Assert.Equal(0, BancoTeste.Executa("daldeno", "SELECT * FROM ldp_ld_despesa_fixa WHERE CodCanal=13").Rows.Count);
        }
    }
}
