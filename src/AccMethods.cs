/*
 * Wraps the access-control tables (users, permissions, modules, and the two link tables that pair
 * permissions with users and with modules) in SQL statements run against the database named at
 * construction. Every method follows one path: assign the statement to the sql field, create a
 * fresh Conexao, register each value under the @-name used in the statement, then call
 * ExecuteNonQuery for writes or ExecuteReader for reads, passing banco. A ConexaoException is
 * rethrown as a plain Exception whose message begins with the class and method name in brackets.
 * The sql and conexao fields are overwritten on each call, so only banco carries over between
 * calls.
 */
using System;
using System.Linq;
using Daldeno.Util;
using System.Data;

namespace Daldeno.Business
{
    public class AccMethods
    {
        /// <summary>
        /// Replaced with a new instance at the start of every method, so parameters added in one
        /// call never reach the next statement.
        /// </summary>
        private Conexao conexao;
        /// <summary>
        /// Passed to every ExecuteNonQuery and ExecuteReader call; set once by the constructor and
        /// never changed afterwards.
        /// </summary>
        private string banco;
        /// <summary>
        /// Each method assigns this before using it, so its earlier value never affects a call.
        /// </summary>
        private string sql;

        /// <summary>
        /// Stores only the database name; no Conexao exists until a method runs.
        /// </summary>
        public AccMethods(string banco)
        {
            this.banco = banco;
        }
        #region Inserts
        public void insereUsuario(string codUsuario, string nomeUsuario)
        {
            try
            {
                // There is no column list, so the three values fill acc_usuario's columns in table
                // order. The table must therefore have exactly these three columns in this order.
                // Every new user starts with status true, and only alterarUsuario changes it.
                sql = @"INSERT INTO acc_usuario VALUES(@codUsuario, @nomeUsuario, @status) ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                conexao.AdicionaParametro("@nomeUsuario", nomeUsuario);
                conexao.AdicionaParametro("@status", true);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                // Only ConexaoException is converted here; any other exception passes out
                // unchanged. The prefix lets a logged message show which method failed.
                throw new Exception("[AccMethods].[insereUsuario] " + e.Message);
            }
        }
        public void inserePermissao(string nomePermissao, string obsPermissao) { 
            try
            {
                // codPermissao is not supplied, so its value comes from the database's default for
                // that column. The int overloads below (alterarPermissao, deletePermissao,
                // selectPermissao) take that stored value as their key.
                sql = @"INSERT INTO acc_permissao (nomePermissao, obsPermissao) VALUES(@nomePermissao, @obsPermissao) ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@nomePermissao", nomePermissao);
                conexao.AdicionaParametro("@obsPermissao", obsPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[inserePermissao] " + e.Message);
            }
        }
        public void insereModulo(string codModulo, string nomeModulo)
        {
            try
            {
                // Like insereUsuario, this relies on column order: acc_modulo must hold the code
                // and then the name as its only two columns.
                sql = @"INSERT INTO acc_modulo VALUES(@codModulo, @nomeModulo) ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                conexao.AdicionaParametro("@nomeModulo", nomeModulo);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[insereModulo] " + e.Message);
            }
        }

        #endregion

        #region Update
        public void alterarUsuario(string codUsuario, string nomeUsuario, bool status)
        {
            try
            {
                // Name and status are rewritten together. A caller that changes only one must pass
                // the current value of the other, for example read first with
                // selectUsuario(codUsuario). The method returns void, so callers cannot tell
                // whether codUsuario matched any row.
                sql = @"UPDATE acc_usuario SET nomeUsuario=@nomeUsuario, status=@status
                            WHERE codUsuario=@codUsuario";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                conexao.AdicionaParametro("@nomeUsuario", nomeUsuario);
                conexao.AdicionaParametro("@status", status);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[alterarUsuario] " + e.Message);
            }
        }
        public void alterarPermissao(int codPermissao, string nomePermissao, string obsPermissao)
        {
            try
            {
                // Both text columns are overwritten, so passing null or empty for obsPermissao
                // replaces the stored note rather than keeping it.
                sql = @"UPDATE acc_permissao SET nomePermissao=@nomePermissao, obsPermissao=@obsPermissao WHERE codPermissao=@codPermissao";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                conexao.AdicionaParametro("@nomePermissao", nomePermissao);
                conexao.AdicionaParametro("@obsPermissao", obsPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[alterarPermissao] " + e.Message);
            }
        }
        public void alterarModulo(string codModulo, string nomeModulo)
        {
            try
            {
                sql = @"UPDATE acc_modulo SET nomeModulo=@nomeModulo WHERE codModulo=@codModulo";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                conexao.AdicionaParametro("@nomeModulo", nomeModulo);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[alterarModulo] " + e.Message);
            }
        }

        #endregion

        #region Deletes

        public void deleteUsuario(string codUsuario)
        {
            try
            {
                // Removes only the acc_usuario row. Whether rows in acc_x_usuario_permissao block
                // this delete, follow it, or are left behind is decided by the database schema,
                // not here.
                sql = @"DELETE FROM acc_usuario WHERE codUsuario=@codUsuario";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[deleteUsuario] " + e.Message);
            }
        }
        public void deletePermissao(int codPermissao)
        {
            try
            {
                // This permission can be referenced from both link tables. As with deleteUsuario,
                // the schema decides what happens to those link rows.
                sql = @"DELETE FROM acc_permissao WHERE codPermissao=@codPermissao";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[deletePermissao] " + e.Message);
            }
        }
        public void deleteModulo(string codModulo)
        {
            try
            {
                sql = @"DELETE FROM acc_modulo WHERE codModulo=@codModulo";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[deleteModulo] " + e.Message);
            }
        }

        #endregion

        #region Vinculos
        public void insereUsuarioPermissao(string codUsuario, int codPermissao)
        {
            try
            {
                // Adds one link row per call. Inserting the same pair twice either adds a
                // duplicate or fails, depending on the table's keys. Picking codPermissao from
                // selectUsuarioPermissaoNaoVinculado avoids pairs that already exist.
                sql = @"insert into acc_x_usuario_permissao (codUsuario,codPermissao) values (@codUsuario,@codPermissao)";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[insereUsuarioPermissao] " + e.Message);
            }
        }
        public void deleteUsuarioPermissao(string codUsuario, int codPermissao)
        {
            try
            {
                // Matching on both keys removes only this one pairing. The user and permission
                // rows themselves stay.
                sql = @"delete from acc_x_usuario_permissao where codUsuario=@codUsuario and codPermissao=@codPermissao";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[deleteUsuarioPermissao] " + e.Message);
            }
        }
        public void insereModuloPermissao(string codModulo, int codPermissao)
        {
            try
            {
                // Same pattern as insereUsuarioPermissao, but for the module link table. The
                // matching source of unlinked permissions is selectModuloPermissaoNaoVinculado.
                sql = @"insert into acc_x_modulo_permissao (codModulo,codPermissao) values (@codModulo,@codPermissao)";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[insereModuloPermissao] " + e.Message);
            }
        }
        public void deleteModuloPermissao(string codModulo, int codPermissao)
        {
            try
            {
                // Removes only the pairing of this module and permission; other links of either
                // side are untouched.
                sql = @"delete from acc_x_modulo_permissao where codModulo=@codModulo and codPermissao=@codPermissao";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[deleteModuloPermissao] " + e.Message);
            }
        }

        #endregion

        #region Consulta
        public DataTable selectUsuario()
        {
            try
            {
                // Returns every user whatever their status; filtering on the status column is left
                // to the caller.
                sql = @"SELECT codUsuario, nomeUsuario, status FROM acc_usuario ";
                conexao = new Conexao();
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                // Both selectUsuario overloads use this same prefix, so the message alone does not
                // show which overload failed.
                throw new Exception("[AccMethods].[selectUsuario] " + e.Message);
            }
        }
        public DataTable selectPermissao()
        {
            try
            {
                sql = @"SELECT codPermissao, nomePermissao, obsPermissao FROM acc_permissao ";
                conexao = new Conexao();
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectPermissao] " + e.Message);
            }
        }
        public DataTable selectModulo()
        {
            try
            {
                sql = @"SELECT codModulo, nomeModulo FROM acc_modulo ";
                conexao = new Conexao();
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectModulo] " + e.Message);
            }
        }
        public DataTable selectUsuario(string codUsuario)
        {
            try
            {
                // Returns the same columns as the parameterless overload, so callers can handle
                // the rows the same way. The table is empty when no user has this code.
                sql = @"SELECT codUsuario, nomeUsuario, status FROM acc_usuario WHERE codUsuario=@codUsuario";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectUsuario] " + e.Message);
            }
        }
        public DataTable selectPermissao(int codPermissao)
        {
            try
            {
                // Looks up by the generated codPermissao, not by name. Duplicate names are
                // therefore still told apart here.
                sql = @"SELECT codPermissao, nomePermissao, obsPermissao FROM acc_permissao WHERE codPermissao=@codPermissao";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codPermissao", codPermissao);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectPermissao] " + e.Message);
            }
        }
        public DataTable selectModulo(string codModulo)
        {
            try
            {
                // Returns the same two columns as the parameterless overload. An unknown code
                // gives an empty table rather than an error.
                sql = @"SELECT codModulo, nomeModulo FROM acc_modulo WHERE codModulo=@codModulo ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectModulo] " + e.Message);
            }
        }
        public DataTable selectUsuarioPermissaoVinculado(string codUsuario)
        {
            try
            {
                // The inner joins drop users with no links, so the result is empty both for an
                // unknown user and for a user with no permissions. Example: links (u1,1) and
                // (u1,3) return permissions 1 and 3 for u1.
                sql = @"select pe.codPermissao, pe.nomePermissao from acc_usuario us
                        inner join acc_x_usuario_permissao up on up.codUsuario = us.codUsuario
                        inner join acc_permissao pe on pe.codPermissao = up.codPermissao
                        where us.codUsuario=@codUsuario ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectUsuarioPermissaoVinculado] " + e.Message);
            }
        }
        public DataTable selectUsuarioPermissaoNaoVinculado(string codUsuario)
        {
            try
            {
                // Returns the complement of selectUsuarioPermissaoVinculado: the subquery is that
                // same join, and NOT IN keeps every other permission. Example: with permissions 1,
                // 2 and 3 and links (u1,1) and (u1,3), u1 gets only 2. An unknown user gets all
                // three, because the subquery is empty. The subquery's values come through an
                // equality join, so they are never null, and NOT IN works as a plain exclusion.
                sql = @"select pen.codPermissao, nomePermissao from acc_permissao pen
                        where pen.codPermissao not in( select pe.codPermissao from acc_usuario us
                        inner join acc_x_usuario_permissao up on up.codUsuario = us.codUsuario
                        inner join acc_permissao pe on pe.codPermissao = up.codPermissao
                        where us.codUsuario=@codUsuario) ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codUsuario", codUsuario);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectUsuarioPermissaoNaoVinculado] " + e.Message);
            }
        }
        public DataTable selectModuloPermissaoVinculado(string codModulo)
        {
            try
            {
                // Unlike the user version, acc_modulo is not joined. Links are therefore found by
                // codModulo even if the module row itself is absent.
                sql = @"select pe.codPermissao, pe.nomePermissao from acc_permissao pe
                        inner join acc_x_modulo_permissao up on up.codPermissao = pe.codPermissao
                        where up.codModulo=@codModulo ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectModuloPermissaoVinculado] " + e.Message);
            }
        }
        public DataTable selectModuloPermissaoNaoVinculado(string codModulo)
        {
            try
            {
                // Returns the complement of selectModuloPermissaoVinculado using the same NOT IN
                // pattern. Example: with permissions 1, 2 and 3 and one link (m1,2), m1 gets 1 and
                // 3. A module with no links gets every permission.
                sql = @"select pen.codPermissao, nomePermissao from acc_permissao pen
                        where pen.codPermissao not in( select pe.codPermissao from acc_permissao pe
                        inner join acc_x_modulo_permissao up on up.codPermissao = pe.codPermissao
                        where up.codModulo=@codModulo) ";
                conexao = new Conexao();
                conexao.AdicionaParametro("@codModulo", codModulo);
                return conexao.ExecuteReader(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[AccMethods].[selectModuloPermissaoNaoVinculado] " + e.Message);
            }
        }
        #endregion
    }
}
