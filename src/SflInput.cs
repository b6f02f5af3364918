/*
 * Stores what the tablet sends: each method binds the fields of one record, or of an order header
 * and its items, as named parameters of an INSERT into an sfl_edi_* table and runs it in the
 * database the caller names. insertLogPedido instead writes a raw request and record pair to
 * sfl_log_pedido. The rep code stored always comes from the codRep argument, never from the record
 * object. Every statement gets its own Conexao, which opens and closes a connection for that one
 * command. Database errors reach the caller as a plain Exception whose message starts with the
 * class and method name.
 */
using System;
using Daldeno.Util;

namespace Daldeno.Business
{
    /// <summary>
    /// Grava os registros enviados pelo tablet nas tabelas sfl_edi_*
    /// </summary>
    public class SflInput
    {
        /// <summary>
        /// Shared by every method and replaced before each statement, because a Conexao keeps every
        /// parameter added to it and would send the earlier ones along with the next command.
        /// </summary>
        private Conexao conexao;
        /// <summary>
        /// Overwritten by each method before use, so it carries nothing from one call to the next.
        /// </summary>
        private string sql;

        /// <summary>
        /// banco is the connection-string name handed on to Conexao; a null string field of visita
        /// is stored as NULL, while the numeric and date fields, being value types, are always sent
        /// as values.
        /// </summary>
        public void insertVisitaNegativa(sflVisitaNegativa visita, int codRep, string banco)
        {
            try
            {
                sql = "INSERT INTO sfl_edi_visita_negativa (id, codRep, codEmitente, data, hora, codMotivoNaoVenda, obsAdicional, codEmpresa, latitude, longitude) " +
                        "VALUES (@id, @codRep, @codEmitente, @data, @hora, @codMotivo, @obsAdicional, @codEmpresa, @latitude, @longitude)";

                conexao = new Conexao();
                // The tablet's idVisita goes into column id.
                conexao.AdicionaParametro("@id", visita.idVisita);
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@codEmitente", visita.codEmitente);
                conexao.AdicionaParametro("@data", visita.data);
                conexao.AdicionaParametro("@hora", visita.hora);
                // Parameter @codMotivo fills column codMotivoNaoVenda.
                conexao.AdicionaParametro("@codMotivo", visita.codMotivo);
                conexao.AdicionaParametro("@obsAdicional", visita.obsAdicional);
                conexao.AdicionaParametro("@codEmpresa", visita.codEmpresa);
                conexao.AdicionaParametro("@latitude", visita.latitude);
                conexao.AdicionaParametro("@longitude", visita.longitude);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                // Only the message survives: the ConexaoException and its inner SqlException are
                // not attached, and exceptions of any other type pass through unwrapped.
                throw new Exception("[SflInput].[insertVisitaNegativa] " + e.Message);
            }
        }

        /// <summary>
        /// Writes the header first and then one row per item, each through its own connection and
        /// with no enclosing transaction, so a failure partway leaves the header and the earlier
        /// items stored. itens must not be null; an empty array stores a header alone.
        /// </summary>
        public void insertPedido(sflPedido pedido, sflItemPedido[] itens, int codRep, string banco)
        {
            try
            {
                sql = "INSERT INTO sfl_edi_pedido (idPedido, codRep, dataPedido, horaPedido, codEstabel, codEmitente, codFormaPagto, codCondPagto, " +
                        "percDescFin, localEntrega, dataEntrega, horaEntregaInicio, horaEntregaFinal, valTotMercadoria, valDesconto, valTotPedido, " +
                        "obsPedido, obsNfe, nrPedidoCliente, codEmpresa, latitude, longitude) " +
                        "VALUES (@idPedido, @codRep, @dataPedido, @horaPedido, @codEstabel, @codEmitente, @codFormaPagto, @codCondPagto, " +
                        "@percDescFin, @localEntrega, @dataEntrega, @horaEntregaInicio, @horaEntregaFinal, @valTotMercadoria, @valDesconto, @valTotPedido, " +
                        "@obsPedido, @obsNfe, @nrPedidoCliente, @codEmpresa, @latitude, @longitude)";

                conexao = new Conexao();
                conexao.AdicionaParametro("@idPedido", pedido.idPedido);
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@dataPedido", pedido.dataPedido);
                conexao.AdicionaParametro("@horaPedido", pedido.horaPedido);
                conexao.AdicionaParametro("@codEstabel", pedido.codEstabel);
                conexao.AdicionaParametro("@codEmitente", pedido.codEmitente);
                conexao.AdicionaParametro("@codFormaPagto", pedido.codFormaPagto);
                conexao.AdicionaParametro("@codCondPagto", pedido.codCondPagto);
                conexao.AdicionaParametro("@percDescFin", pedido.percDescFin);
                conexao.AdicionaParametro("@localEntrega", pedido.localEntrega);
                conexao.AdicionaParametro("@dataEntrega", pedido.dataEntrega);
                conexao.AdicionaParametro("@horaEntregaInicio", pedido.horaEntregaInicio);
                conexao.AdicionaParametro("@horaEntregaFinal", pedido.horaEntregaFinal);
                conexao.AdicionaParametro("@valTotMercadoria", pedido.valTotMercadoria);
                conexao.AdicionaParametro("@valDesconto", pedido.valDesconto);
                conexao.AdicionaParametro("@valTotPedido", pedido.valTotPedido);
                conexao.AdicionaParametro("@obsPedido", pedido.obsPedido);
                conexao.AdicionaParametro("@obsNfe", pedido.obsNfe);
                conexao.AdicionaParametro("@nrPedidoCliente", pedido.nrPedidoCliente);
                conexao.AdicionaParametro("@codEmpresa", pedido.codEmpresa);
                conexao.AdicionaParametro("@latitude", pedido.latitude);
                conexao.AdicionaParametro("@longitude", pedido.longitude);
                conexao.ExecuteNonQuery(sql, banco);

                // Items are linked by their own idPedido and sequencia, not by pedido.idPedido, so
                // the caller has to fill both consistently.
                foreach (sflItemPedido item in itens)
                {
                    sql = "INSERT INTO sfl_edi_item_pedido (idPedido, sequencia, itCodigo, qtdCaixa, qtdKg, precoUnitario, total, codTabPre, tipoPreco, dataValidade, unFatur) " +
                            "VALUES (@idPedido, @sequencia, @itCodigo, @qtdCaixa, @qtdKg, @precoUnitario, @total, @codTabPre, @tipoPreco, @dataValidade, @unFatur)";

                    // A fresh Conexao per item; reusing the previous one would resend the header's
                    // parameters and repeat names such as @idPedido.
                    conexao = new Conexao();
                    conexao.AdicionaParametro("@idPedido", item.idPedido);
                    conexao.AdicionaParametro("@sequencia", item.sequencia);
                    conexao.AdicionaParametro("@itCodigo", item.itCodigo);
                    conexao.AdicionaParametro("@qtdCaixa", item.qtdCaixa);
                    conexao.AdicionaParametro("@qtdKg", item.qtdKg);
                    conexao.AdicionaParametro("@precoUnitario", item.precoUnitario);
                    conexao.AdicionaParametro("@total", item.total);
                    conexao.AdicionaParametro("@codTabPre", item.codTabPre);
                    conexao.AdicionaParametro("@tipoPreco", item.tipoPreco);
                    conexao.AdicionaParametro("@dataValidade", item.dataValidade);
                    conexao.AdicionaParametro("@unFatur", item.unFatur);
                    conexao.ExecuteNonQuery(sql, banco);
                }
            }
            catch (ConexaoException e)
            {
                // A failure in the header or in any item gives the same prefix, so the message
                // does not tell which insert failed.
                throw new Exception("[SflInput].[insertPedido] " + e.Message);
            }
        }

        /// <summary>
        /// coordenada.codRep is not read; the codRep argument is what gets stored.
        /// </summary>
        public void insertCoordenada(sflCoordenada coordenada, int codRep, string banco)
        {
            try
            {
                sql = "INSERT INTO sfl_edi_coordenada (codRep, data, latitude, longitude, precisao, provider) " +
                        "VALUES (@codRep, @data, @latitude, @longitude, @precisao, @provider)";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", coordenada.data);
                conexao.AdicionaParametro("@latitude", coordenada.latitude);
                conexao.AdicionaParametro("@longitude", coordenada.longitude);
                conexao.AdicionaParametro("@precisao", coordenada.precisao);
                conexao.AdicionaParametro("@provider", coordenada.provider);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflInput].[insertCoordenada] " + e.Message);
            }
        }

        /// <summary>
        /// evento.codRep is not read; the codRep argument is what gets stored.
        /// </summary>
        public void insertEvento(sflEvento evento, int codRep, string banco)
        {
            try
            {
                sql = "INSERT INTO sfl_edi_evento (codRep, data, origem, valor) VALUES (@codRep, @data, @origem, @valor)";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", evento.data);
                conexao.AdicionaParametro("@origem", evento.origem);
                conexao.AdicionaParametro("@valor", evento.valor);
                conexao.ExecuteNonQuery(sql, banco);
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflInput].[insertEvento] " + e.Message);
            }
        }

        /// <summary>
        /// Stores request and reg as given, stamped with this server's DateTime.Now rather than
        /// with any date sent by the tablet.
        /// </summary>
        public void insertLogPedido(int codRep, string request, string reg)
        {
            try
            {
                sql = "INSERT INTO sfl_log_pedido (codRep, data, request, registro) VALUES (@codRep, @data, @request, @registro)";

                conexao = new Conexao();
                conexao.AdicionaParametro("@codRep", codRep);
                conexao.AdicionaParametro("@data", DateTime.Now);
                conexao.AdicionaParametro("@request", request);
                conexao.AdicionaParametro("@registro", reg);
                // Always the 'daldeno' database, whatever database the other methods were given.
                conexao.ExecuteNonQuery(sql, "daldeno");
            }
            catch (ConexaoException e)
            {
                throw new Exception("[SflInput].[insertLogPedido] " + e.Message);
            }
        }
    }
}
