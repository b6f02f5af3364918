/*
 * Wraps one SflMethods instance, built for a representative code and a database name, and hands
 * its tables out as DataTables. Most getters simply forward the call, passing either a fixed 0 or
 * the emitter code stored at construction. Two methods do their own work. getHistoricoVisitas
 * merges negative and positive visit records into one table sorted newest first.
 * getPedidoMinimoELimiteCredito walks the credit-limit rows and works out credit and available
 * credit by position code.
 */
using System;
using System.Data;
namespace Daldeno.Business
{
    public class SflFrameWeb
    {
        /// <summary>
        /// Created once in the constructor; every getter reads it, so the object is usable only
        /// after construction.
        /// </summary>
        private SflMethods sfl;
        /// <summary>
        /// Read only by getEmitente and getClientesEnderecoEntr; inside
        /// getPedidoMinimoELimiteCredito a local of the same name hides it.
        /// </summary>
        private int codEmitente;
        private int codRep;
        private string banco;
        public SflFrameWeb(int codRep, int codEmitente, string banco)
        {
            this.codRep = codRep;
            this.codEmitente = codEmitente;
            this.banco = banco;
            this.sfl = new SflMethods(codRep, banco);
        }
        public DataTable getPreco()
        {
            return sfl.tablePreco();
        }
        public DataTable getTabPreCliente()
        {
            return sfl.tableTabPreCliente();
        }
        public DataTable getAcompMeta()
        {
            return sfl.tableAcompMeta();
        }
        public DataTable getTitulos()
        {
            return sfl.tableTitulos(0);
        }
        public DataTable getContEmit()
        {
            return sfl.tableContEmit(0);
        }
        public DataTable getHistoricoCliente()
        {
            return sfl.tableHistoricoCliente(0);
        }
        public DataTable getHistoricoVisitas()
        {
            // Fixed six-column schema that both visit sources are mapped into, so rows from either
            // query line up.
            DataTable tabFinal = new DataTable();
            tabFinal.Columns.Add(new DataColumn("data", typeof(DateTime)));
            tabFinal.Columns.Add(new DataColumn("codEmitente", typeof(int)));
            tabFinal.Columns.Add(new DataColumn("codMotivoNaoVenda", typeof(int)));
            tabFinal.Columns.Add(new DataColumn("descricao", typeof(string)));
            tabFinal.Columns.Add(new DataColumn("obsAdicional", typeof(string)));
            tabFinal.Columns.Add(new DataColumn("hora", typeof(string)));

            // The range starts on the first day of the month three months back and ends now; for
            // example, on 15 May the start is 1 February. DateTime.Now is read separately for each
            // argument.
            foreach (DataRow dr in this.sfl.tableHistoricoVisitasNegativas(0, new DateTime(DateTime.Now.AddMonths(-3).Year, DateTime.Now.AddMonths(-3).Month, 1), DateTime.Now).Rows)
            {
                // Negative visits map source columns 0 to 5 straight across.
                tabFinal.Rows.Add(Convert.ToDateTime(dr[0]), Convert.ToInt32(dr[1]), Convert.ToInt32(dr[2]), Convert.ToString(dr[3]), Convert.ToString(dr[4]), Convert.ToString(dr[5]));
            }
            foreach (DataRow dr in this.sfl.tableHistoricoVisitasPositivas(0, new DateTime(DateTime.Now.AddMonths(-3).Year, DateTime.Now.AddMonths(-3).Month, 1), DateTime.Now).Rows)
            {
                // Positive visits skip source column 4: column 5 is formatted with "N" (grouped
                // digits, two decimals) into obsAdicional, and column 6 becomes hora.
                tabFinal.Rows.Add(Convert.ToDateTime(dr[0]), Convert.ToInt32(dr[1]), Convert.ToInt32(dr[2]), Convert.ToString(dr[3]), Convert.ToDecimal(dr[5]).ToString("N"), Convert.ToString(dr[6]));
            }

            // hora is a string column, so rows on the same date are ordered by text, not by time
            // value.
            tabFinal.DefaultView.Sort = "data DESC,hora DESC";

            // Sorting a DefaultView does not reorder the underlying rows, so ToTable is needed to
            // return the rows in sorted order.
            tabFinal = tabFinal.DefaultView.ToTable();

            return tabFinal;
        }
        public DataTable getPedidoMinimoELimiteCredito()
        {
            int posicao = 0;
            int tipoAvaliacao = 0;
            int codUsuario = 0;
            int codEmitente = 0;
            string cpfcnpj = string.Empty;
            decimal limiteCredito = 0;
            decimal limiteDisponivel = 0;
            decimal creditoTotal = 0;
            decimal debitosTotal = 0;
            decimal debitosEmAbertoTotal = 0;
            DataTable dtFinal = new DataTable();
            dtFinal.Columns.Add(new DataColumn("codEmitente", typeof(int)));
            dtFinal.Columns.Add(new DataColumn("pedidoMinimo", typeof(decimal)));
            dtFinal.Columns.Add(new DataColumn("limiteCredito", typeof(decimal)));
            dtFinal.Columns.Add(new DataColumn("limiteDisponivel", typeof(decimal)));

            // The argument is evaluated once, while codUsuario is still 0; reassigning it inside
            // the loop does not change the query.
            foreach (DataRow dr in sfl.tableClientesLimiteCredito(codUsuario).Rows)
            {
                // Expected column order is 0 client code, 1 position, 2 cpfcnpj, 3 limit, 4
                // available, 5 evaluation type.
                codUsuario = Convert.ToInt32(dr[0]);
                cpfcnpj = Convert.ToString(dr[2]);
                posicao = Convert.ToInt32(dr[1]);
                limiteCredito = Convert.ToDecimal(dr[3]);
                limiteDisponivel = Convert.ToDecimal(dr[4]);
                tipoAvaliacao = Convert.ToInt32(dr[5]);

                // Reset for each client so totals never carry over from the previous row.
                creditoTotal = 0;
                debitosTotal = 0;
                debitosEmAbertoTotal = 0;

                if (posicao == 1)
                {
                    if (tipoAvaliacao == 2)
                    {
                        // For evaluation type 2, every client returned for the same cpfcnpj adds
                        // columns 0 and 1 (null counted as 0) to the credit, and adds its own
                        // titles and sales orders to the debits.
                        foreach (DataRow drClientes in sfl.tableMatrizCliente(cpfcnpj).Rows)
                        {
                            creditoTotal += (Convert.ToDecimal(drClientes.IsNull(0) ? 0 : drClientes[0]) + Convert.ToDecimal(drClientes.IsNull(1) ? 0 : drClientes[1]));
                            codEmitente = Convert.ToInt32(drClientes[2]);

                            foreach (DataRow drTitulos in sfl.tableTituloCliente(codEmitente).Rows)
                            {
                                // Titles of type "AN" lower the open debt and all others raise it;
                                // for example, 100 normal plus 30 AN gives 70.
                                if (Convert.ToString(drTitulos[1]).Trim().Equals("AN"))
                                    debitosEmAbertoTotal = debitosEmAbertoTotal - Convert.ToDecimal(drTitulos[0]);
                                else
                                    debitosEmAbertoTotal = debitosEmAbertoTotal + Convert.ToDecimal(drTitulos[0]);
                            }

                            foreach (DataRow drPedidoVenda in sfl.tablePedVendaCliente(codEmitente).Rows)
                            {
                                debitosTotal = debitosTotal + Convert.ToDecimal(drPedidoVenda[0]);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise credit is this row's limit plus available amount, and debits
                        // come from this client alone.
                        creditoTotal = creditoTotal + limiteCredito + limiteDisponivel;

                        foreach (DataRow drTitulos in sfl.tableTituloCliente(codUsuario).Rows)
                        {
                            if (Convert.ToString(drTitulos[1]).Trim().Equals("AN"))
                                debitosEmAbertoTotal = debitosEmAbertoTotal - Convert.ToDecimal(drTitulos[0]);
                            else
                                debitosEmAbertoTotal = debitosEmAbertoTotal + Convert.ToDecimal(drTitulos[0]);
                        }

                        foreach (DataRow drPedidoVenda in sfl.tablePedVendaCliente(codUsuario).Rows)
                        {
                            debitosTotal = debitosTotal + Convert.ToDecimal(drPedidoVenda[0]);
                        }
                    }
                    // Available credit is capped at creditoTotal when net debits are negative.
                    // Credit 1000 with open debt -50 and no orders would give 1050, so 1000 is
                    // reported. Credit 1000 with 300 open and 200 ordered reports 500.
                    if (creditoTotal - debitosEmAbertoTotal - debitosTotal > creditoTotal)
                        dtFinal.Rows.Add(codUsuario, sfl.getValorPedidoMinimoCliente(codUsuario), creditoTotal, creditoTotal);
                    else
                        dtFinal.Rows.Add(codUsuario, sfl.getValorPedidoMinimoCliente(codUsuario), creditoTotal, creditoTotal - debitosEmAbertoTotal - debitosTotal);
                }
                else if (posicao == 2)
                {
                    // Positions 2 to 5 skip the calculation and report fixed constants. Positions
                    // outside 1 to 5 add no row at all.
                    dtFinal.Rows.Add(codUsuario, sfl.getValorPedidoMinimoCliente(codUsuario), 999999999.99, 999999999.99);
                }
                else if (posicao == 3)
                {
                    dtFinal.Rows.Add(codUsuario, sfl.getValorPedidoMinimoCliente(codUsuario), 0, 0);
                }
                else if (posicao == 4)
                {
                    dtFinal.Rows.Add(codUsuario, sfl.getValorPedidoMinimoCliente(codUsuario), 0, 0);
                }
                else if (posicao == 5)
                {
                    dtFinal.Rows.Add(codUsuario, sfl.getValorPedidoMinimoCliente(codUsuario), 888888888.88, 888888888.88);
                }
            }

            return dtFinal;
        }
        public DataTable getPrecoPromo()
        {
            return sfl.tablePrecoPromo(0);
        }
        public DataTable getEmitente()
        {
            // Uses the stored emitter code rather than 0.
            return sfl.tableClientes(codEmitente);
        }
        public DataTable getDisponibilidade()
        {
            return sfl.tableDisponibilidade();
        }
        public DataTable getPedido()
        {
            return sfl.tablePedido(0);
        }
        public DataTable getItemPedido()
        {
            return sfl.tableItemPedido(0);
        }
        public DataTable getLocEntr()
        {
            return sfl.tableLocEntr(0);
        }
        public DataTable getClientesEndereco()
        {
            return sfl.tableClientesEndereco(0);
        }
        public DataTable getClientesEnderecoEntr()
        {
            // Calls the same query as getLocEntr, but filtered by the stored emitter code instead
            // of 0.
            return sfl.tableLocEntr(codEmitente);
        }
        public DataTable getEstruturaCliente()
        {
            return sfl.tableEstruturaCliente();
        }
        /// <summary>
        /// Passes the date range through unchanged; no order or bounds check is done here.
        /// </summary>
        public DataTable getRoteiro(DateTime dataIni, DateTime dataFim)
        {
            return sfl.tableVisitaRoteiro(dataIni, dataFim);
        }
        public DataTable getItemDescricao()
        {
            return sfl.tableItemDescricao();
        }
    }
}
