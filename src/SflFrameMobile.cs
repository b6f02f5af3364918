/*
 * Builds the text records sent to the mobile sales framework and reads the records it sends back.
 * Each get method reads a DataTable from the SflMethods instance made in the constructor and turns
 * every row into one line: a three-digit code, a colon, then comma-separated fields in braces,
 * followed by CRLF. getItem also fills the two shared builders that getItemComplement and
 * getFamilia return, so those two return content only after getItem has run on the same instance.
 * Going the other way, convertePedido and converteVisitaNegativa slice fixed-width strings into
 * sflPedido and sflVisitaNegativa objects, which setPedido and setVisitaNegativa pass to SflInput.
 * setPedido first checks each item's availability before it inserts the order. The
 * concatenaFiltroString overloads parse pipe-separated KEY=value filters for the filtered queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Daldeno.Util;
using System.Globalization;

namespace Daldeno.Business
{
    /// <summary>
    /// classe com métodos que implementam o framework palm no tablet
    /// </summary>
    public class SflFrameMobile
    {
        /// <summary>
        /// Source of every table read here; created once in the constructor from the representative
        /// code and the database name.
        /// </summary>
        private SflMethods sfl;
        /// <summary>
        /// Written as the first field of most outgoing records. getHistoricoVisitas and
        /// getVisitaRoteiroFiltro overwrite it from their filter, so later calls on the same
        /// instance use the new value.
        /// </summary>
        private int codEmpresa;
        private int codRep;
        /// <summary>
        /// Set in the constructor and reassigned by the filtered methods from the company code:
        /// company 1 maps to one database name and any other value maps to the other.
        /// </summary>
        private string banco;
        /// <summary>
        /// Writer used by the set methods and setLog to persist parsed records.
        /// </summary>
        SflInput inp = new SflInput();
        /// <summary>
        /// Terminator appended after each record, so every record ends with CRLF.
        /// </summary>
        private string crlf = "\r\n";
        /// <summary>
        /// Holds the 220 records built by getItem. It is never cleared, so each further getItem
        /// call on the same instance appends the whole set again.
        /// </summary>
        StringBuilder retornoItemComplement = new StringBuilder();
        /// <summary>
        /// Holds the 240 family records built by getItem. Like the complement builder it is never
        /// cleared, so it grows with each getItem call.
        /// </summary>
        StringBuilder retornoFamilia = new StringBuilder();

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="codRep">Representante</param>
        /// <param name="codEmpresa">Empresa</param>
        public SflFrameMobile(int codRep, int codEmpresa, string banco)
        {
            // codEmpresa is not passed to SflMethods; the company code only enters the output when
            // the records are formatted here.
            this.sfl = new SflMethods(codRep, banco);
            this.codEmpresa = codEmpresa;
            this.codRep = codRep;
            this.banco = banco;
        }

        /// <summary>
        /// método que retorna a versão de SFL que o framework na palm está
        /// </summary>
        /// <returns></returns>
        public StringBuilder getVersaoSfl()
        {
            StringBuilder retorno = new StringBuilder();
            // The version is a literal and is not read from any table.
            retorno.Append("000:{'0.92'}");
            retorno.Append(crlf);

            return retorno;
        }

        /// <summary>
        /// método que retorna todas empresas dos representantes para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getEmpresa()
        {
            StringBuilder retorno = new StringBuilder();

            // The company list is fixed in code: two records, each with a code, a name and an S/N
            // flag. No query is made.
            retorno.Append("001:{1,'Daldeno','S'}");
            retorno.Append(crlf);
            retorno.Append("001:{2,'Marca Dois','N'}");
            retorno.Append(crlf);

            return retorno;
        }

        /// <summary>
        /// método que retorna os dados do vendedor para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getVendedor()
        {
            // The try/catch rethrows any failure as a new Exception whose message is the method
            // name plus the original message. The original exception is not attached, so its type
            // and stack trace are lost. Most getters below use the same wrapper.
            try
            {
                StringBuilder retorno = new StringBuilder();
                // Produces one 003 record per seller row, in the order the table returns them; an
                // empty table yields an empty builder.
                foreach (DataRow dr in sfl.tableVendedor().Rows)
                {
                    // Columns 0 and 3 go through Convert.ToInt32, which throws on DBNull, and the
                    // catch then rewraps that error. Columns 1 and 2 are formatted by
                    // Converte.getStringSfl.
                    retorno.Append("003:" + "{" + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Convert.ToInt32(dr[3]) + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getVendedor: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os dados do estabelecimento para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getEstabelec()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                // The company field comes from the instance, not from the row, as it does in every
                // record below that carries a company code.
                foreach (DataRow dr in sfl.tableEstabelec().Rows)
                {
                    // Column 2 becomes S only when its text is exactly X (case-sensitive,
                    // untrimmed) and N otherwise. A DBNull also gives N, because Convert.ToString
                    // of DBNull is an empty string.
                    retorno.Append("005:" + "{" + this.codEmpresa + "," + Converte.getStringSfl(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "," + Converte.getStringSfl(Convert.ToString(dr[2]).Equals("X") ? "S" : "N") + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getEstabelec: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna a lista de contato dos clientes para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getContEmit()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableContEmit(0).Rows)
                {
                    // After the company code come an integer client column and six string columns.
                    // The last field is the literal 01/01, which is not taken from the row.
                    retorno.Append("012:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Converte.getStringSfl(dr[3]) + "," + Converte.getStringSfl(dr[4]) + "," + Converte.getStringSfl(dr[5]) + "," + Converte.getStringSfl(dr[6]) + ",01/01}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getContEmit: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna o endereço de cobrança dos clientes para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getEnderecoCobranca()
        {
            // No try/catch here, so a conversion error reaches the caller as the original
            // exception, without the method-name prefix.
            StringBuilder retorno = new StringBuilder();
            foreach (DataRow dr in sfl.tableClientesEndereco(0).Rows)
            {
                // Column 0 must convert to int; columns 1 to 6 are written as strings.
                retorno.Append("020:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Converte.getStringSfl(dr[3]) + "," + Converte.getStringSfl(dr[4]) + "," + Converte.getStringSfl(dr[5]) + "," + Converte.getStringSfl(dr[6]) + "}");
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna o local de entrega dos clientes para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getLocalEntrega()
        {
            StringBuilder retorno = new StringBuilder();
            foreach (DataRow dr in sfl.tableLocEntr(0).Rows)
            {
                // Same shape as the billing address, plus one more string column (7).
                retorno.Append("025:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Converte.getStringSfl(dr[3]) + "," + Converte.getStringSfl(dr[4]) + "," + Converte.getStringSfl(dr[5]) + "," + Converte.getStringSfl(dr[6]) + "," + Converte.getStringSfl(dr[7]) + "}"); //025:{"1,'.....}
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna as formas de pagamento para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getFormaPagto()
        {
            StringBuilder retorno = new StringBuilder();
            // The payment forms are fixed in code: three records with codes 1 to 3, each tagged
            // with the current company code.
            retorno.Append("030:{" + this.codEmpresa + ",1,'Carteira'}");
            retorno.Append(crlf);
            retorno.Append("030:{" + this.codEmpresa + ",2,'Duplicata'}");
            retorno.Append(crlf);
            retorno.Append("030:{" + this.codEmpresa + ",3,'Cheque'}");
            retorno.Append(crlf);
            return retorno;
        }

        /// <summary>
        /// método que retorna as condições de pagamento para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCondPagto()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableCondPagto().Rows)
                {
                    // Column 0 is the integer code and column 1 the description.
                    retorno.Append("035:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCondPagto: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os canais de venda para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCanalVenda()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableCanalVenda().Rows)
                {
                    // Same two-column layout as the payment conditions.
                    retorno.Append("040:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}"); //040:{1,'Fixo Ap.'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCanalVenda: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as regiões de venda para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getRegiaoVenda()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableRegiaoVenda().Rows)
                {
                    // Two integer key columns come before the description.
                    retorno.Append("044:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getRegiaoVenda: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as áreas de venda para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getAreaVenda()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableAreaVenda().Rows)
                {
                    // Three integer key columns, one more than the region records, come before the
                    // description.
                    retorno.Append("046:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Convert.ToInt32(dr[2]) + "," + Converte.getStringSfl(dr[3]) + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getAreaVenda: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os subcanais de venda para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getSubCanalVenda()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableSubCanalVenda().Rows)
                {
                    // Four integer key columns come before the description.
                    retorno.Append("048:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Convert.ToInt32(dr[2]) + "," + Convert.ToInt32(dr[3]) + "," + Converte.getStringSfl(dr[4]) + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getSubCanalVenda: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os setores de venda para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getSetorVenda()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableSetorVenda().Rows)
                {
                    // Five integer key columns come before the description. Any DBNull among them
                    // throws and is rewrapped.
                    retorno.Append("050:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Convert.ToInt32(dr[2]) + "," + Convert.ToInt32(dr[3]) + "," + Convert.ToInt32(dr[4]) + "," + Converte.getStringSfl(dr[5]) + "}"); //050:{2,4,1,1,'Setor Recif ML/N'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getSetorVenda: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna a periodicidade que o cliente realiza os pedidos, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getPeriodicidade()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tablePeriodicidade().Rows)
                {
                    // Code and description only.
                    retorno.Append("052:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}"); //052:{2,1,'Semanal'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getPeriodicidade: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os dias de atendimento, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getDiaAtendimento()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableDiaAtendimento().Rows)
                {
                    // Code and description only.
                    retorno.Append("054:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}"); //054:{2,1,'Segunda-Feira'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getDiaAtendimento: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os preços promo, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getPrecoPromo()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tablePrecoPromo(0).Rows)
                {
                    // Column 3 goes through getDecimalComPonto and columns 4 and 5 through
                    // getDateTimeSfl. The same pairing is used by the price-table and price
                    // records below.
                    retorno.Append("060:" + "{" + this.codEmpresa + "," + Converte.getStringSfl(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Converte.getDecimalComPonto(dr[3]) + "," + Converte.getDateTimeSfl(dr[4]) + "," + Converte.getDateTimeSfl(dr[5]) + "}");
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getPrecoPromo: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna o 065 a ser gerado no sfl
        /// </summary>
        /// <returns></returns>
        public StringBuilder getPedidoMinimoAprov()
        {
            // No try/catch. Column 0 must convert to int; column 1 is formatted as a decimal.
            StringBuilder retorno = new StringBuilder();
            foreach (DataRow dr in sfl.tablePedidoMinimoAprov().Rows)
            {
                retorno.Append("065:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getDecimalComPonto(dr[1]) + "}");
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna os títulos dos clientes, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getTitulos()
        {
            StringBuilder retorno = new StringBuilder();
            foreach (DataRow dr in sfl.tableTitulos(0).Rows)
            {
                // Column 7 is written twice, once through getDateTimeSfl and once through
                // getDateTimeSflFormatoNormal, so the record carries the same value in both
                // formats. Column 6 appears only in the second format.
                retorno.Append("070:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Converte.getStringSfl(dr[3]) + "," + Converte.getStringSfl(dr[4]) + "," + Converte.getStringSfl(dr[5]) + "," + Converte.getDateTimeSflFormatoNormal(dr[6]) + "," + Converte.getDateTimeSfl(dr[7]) + "," + Converte.getDateTimeSflFormatoNormal(dr[7]) + "," + Converte.getDecimalComPonto(dr[8]) + "," + Converte.getDecimalComPonto(dr[9]) + "}");
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna os grupos de linha, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getGrupoLinha()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableGrupoLinha().Rows)
                {
                    // First of two queries that both produce 250 records.
                    retorno.Append("250:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}"); //250:{2,1,'Grupo 1'}"
                    retorno.Append(crlf);
                }

                // The second query's rows are appended after the first with the same layout.
                // Nothing removes repeats, so a code present in both tables yields two 250
                // records.
                foreach (DataRow dr in sfl.tableGrupoLinhaGambiarra().Rows)
                {
                    retorno.Append("250:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}"); //250:{2,1,'Grupo 1'}"
                    retorno.Append(crlf);
                }

                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getGrupoLinha: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as categorias de linha, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCategoriaLinha()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableCategoriaLinha().Rows)
                {
                    // Two integer keys, then the description.
                    retorno.Append("260:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "}"); //260:{2,3,1,'Categoria 3'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCategoriaLinha: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as linhas de produtos, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getLinha()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableLinha().Rows)
                {
                    // Three integer keys, then the description.
                    retorno.Append("270:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Convert.ToInt32(dr[2]) + "," + Converte.getStringSfl(dr[3]) + "}"); //270:{2,3,2,1,'Linha 1'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCategoriaLinha: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as tabelas de preço do cliente, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getTabPreCliente()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableTabPreCliente().Rows)
                {
                    // Two integer keys, then the table name.
                    retorno.Append("300:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Convert.ToInt32(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "}"); //300:{2,4,1,'CAV'}"
                    retorno.Append(crlf);
                }
                return retorno;

            }
            catch (Exception ex)
            {

                throw new Exception("Método getTabPreCliente: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os motivos de visita negativa, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getVisitaNegativa()
        {
            try
            {

                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableVisitaNegativa().Rows)
                {
                    // Code and reason description only.
                    retorno.Append("500:" + "{" + this.codEmpresa + "," + Convert.ToInt32(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "}"); //500:{2,7,'Ela Mesma'}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCondPagto: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as famílias de produtos, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getFamilia()
        {
            // Returns the shared builder itself, not a copy. It is empty until getItem runs, and
            // later getItem calls keep appending to the same object the caller holds.
            return this.retornoFamilia;
        }

        /// <summary>
        /// método que retorna as tabelas de preço, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getTabelaPreco()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableTabelaPreco().Rows)
                {

                    // Column 0 is the table key as a string, columns 1 and 2 are decimals, and
                    // columns 3 and 4 are dates.
                    retorno.Append("320:" + "{" + this.codEmpresa + "," + Converte.getStringSfl(dr[0]) + "," + Converte.getDecimalComPonto(dr[1]) + "," + Converte.getDecimalComPonto(dr[2]) + "," + Converte.getDateTimeSfl(dr[3]) + "," + Converte.getDateTimeSfl(dr[4]) + "}"); //320:{2,'CAV',0,162.50,2009-06-01 00:00:00,2009-08-04 00:00:00}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getTabelaPreco: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os preços dos itens da tabela de preço, para atualizar no framework na palm
        /// </summary>
        /// <returns></returns>
        public StringBuilder getPreco()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tablePreco().Rows)
                {
                    // Only the start column (3) comes from the row; the last field is the fixed
                    // literal 99991231 for every row.
                    retorno.Append("350:" + "{" + this.codEmpresa + "," + Converte.getStringSfl(dr[0]) + "," + Converte.getStringSfl(dr[1]) + "," + Converte.getDecimalComPonto(dr[2]) + "," + Converte.getDateTimeSfl(dr[3]) + ",99991231}"); //350:{2,'CAV','SC-ITEM-KG',32.05,2009-01-03 00:00:00,2009-12-31 00:00:00}"
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getPreco: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna o acompanhamento de meta
        /// </summary>
        /// <returns></returns>
        public StringBuilder getAcompanhamentoMeta()
        {
            StringBuilder retorno = new StringBuilder();
            foreach (DataRow dr in sfl.tableAcompMeta().Rows)
            {
                // Column 4 is not used: the record takes columns 0 to 3 and then 5 to 10. Columns
                // 0 and 1 are written unformatted through Convert.ToString.
                retorno.Append("700:" + "{" + this.codEmpresa + "," + Convert.ToString(dr[0]) + "," + Convert.ToString(dr[1]) + "," + Converte.getStringSfl(dr[2]) + "," + Converte.getDecimalComPonto(dr[3]) + "," + Converte.getDecimalComPonto(dr[5]) + "," + Converte.getDecimalComPonto(dr[6]) + "," + Converte.getDecimalComPonto(dr[7]) + "," + Converte.getDecimalComPonto(dr[8]) + "," + Converte.getDecimalComPonto(dr[9]) + "," + Converte.getDecimalComPonto(dr[10]) + "}");
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna os clientes positivados e negativos do mês, com seus respectivos valores
        /// </summary>
        /// <returns></returns>
        public StringBuilder getHistoricoCliente()
        {
            StringBuilder retorno = new StringBuilder();
            foreach (DataRow dr in this.sfl.tableHistoricoCliente(0).Rows)
            {
                // Columns 3 to 6 pass through Convert.ToDecimal before formatting, so a DBNull
                // there throws InvalidCastException. There is no try/catch to rewrap it. Column 2
                // is written unformatted.
                retorno.Append(
                    "080:" + "{" +
                        this.codEmpresa + "," +
                        Convert.ToInt32(dr[0]) + "," +
                        Convert.ToInt32(dr[1]) + "," +
                        Convert.ToString(dr[2]) + "," +
                        Converte.getDecimalComPonto(Convert.ToDecimal(dr[3])) + "," +
                        Converte.getDecimalComPonto(Convert.ToDecimal(dr[4])) + "," +
                        Converte.getDecimalComPonto(Convert.ToDecimal(dr[5])) + "," +
                        Converte.getDecimalComPonto(Convert.ToDecimal(dr[6])) +
                    "}"
                            );
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna o historico de visitas relazadas
        /// </summary>
        /// <returns></returns>
        public StringBuilder getHistoricoVisitas(string filtro)
        {
            StringBuilder retorno = new StringBuilder();

            // These locals hold the window and company taken from the filter; defaults are set
            // first so that missing keys keep them.
            DateTime dataIni, dataFim;
            int codEmpresa;

            // The default window starts on day 1 of the month three months back. Called during
            // month 5 it starts on day 1 of month 2; called during month 1 it starts on day 1 of
            // month 10 of the previous year, because AddMonths also carries the year.
            dataIni = new DateTime(DateTime.Now.AddMonths(-3).Year, DateTime.Now.AddMonths(-3).Month, 1);
            // The window ends on the last day of the current month: day 1 plus one month, minus
            // one day. That gives day 30 in a 30-day month and day 28 or 29 in month 2.
            dataFim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
            // Company 1 is used when the filter has no EMP entry.
            codEmpresa = 1;

            // With an empty filter the instance's company and database name stay unchanged. With
            // any non-empty filter both are overwritten, even without an EMP key, because the
            // local company then keeps its default of 1. A null filter throws
            // NullReferenceException.
            if (!filtro.Equals(""))
            {
                this.concatenaFiltroString(filtro, ref dataIni, ref dataFim, ref codEmpresa);
                this.codEmpresa = codEmpresa;
                this.banco = this.codEmpresa == 1 ? "daldeno" : "cavalo";
            }


            // Three queries share the same window and are appended in this order: negative visits,
            // then the second negative-visit query, then positive visits. All of them are 800
            // records with the representative code from the field.
            foreach (DataRow dr in this.sfl.tableHistoricoVisitasNegativas(0, dataIni, dataFim).Rows)
            {
                // For negative visits the seventh field is a fixed zero decimal. The date from
                // column 0 comes after it, and column 1 goes out unformatted.
                retorno.Append(
                "800:" + "{" +
                    this.codEmpresa + "," +
                    this.codRep + "," +
                    Convert.ToString(dr[1]) + "," +
                    Converte.getStringSfl(dr[2]) + "," +
                    Converte.getStringSfl(dr[3]) + "," +
                    Converte.getStringSfl(dr[4]) + "," +
                    Converte.getDecimalComPonto(0m) + "," +
                    Converte.getDateTimeSfl(dr[0]) + "," +
                    Converte.getStringSfl(dr[5]) + "," +
                    Converte.getDecimalComPonto(dr[6]) + "," +
                    Converte.getDecimalComPonto(dr[7]) +
                "}");
                retorno.Append(crlf);
            }

            // Same column layout and zero amount as the first negative-visit query, so the two
            // sets of rows can be read the same way.
            foreach (DataRow dr in this.sfl.tableHistoricoVisitasNegativasDatasul(0, dataIni, dataFim).Rows)
            {
                retorno.Append(
                "800:" + "{" +
                    this.codEmpresa + "," +
                    this.codRep + "," +
                    Convert.ToString(dr[1]) + "," +
                    Converte.getStringSfl(dr[2]) + "," +
                    Converte.getStringSfl(dr[3]) + "," +
                    Converte.getStringSfl(dr[4]) + "," +
                    Converte.getDecimalComPonto(0m) + "," +
                    Converte.getDateTimeSfl(dr[0]) + "," +
                    Converte.getStringSfl(dr[5]) + "," +
                    Converte.getDecimalComPonto(dr[6]) + "," +
                    Converte.getDecimalComPonto(dr[7]) +
                "}");
                retorno.Append(crlf);
            }

            // Positive visits fill the seventh field from column 5, so their remaining columns sit
            // one position further along than in the negative-visit records (6 to 8 instead of 5
            // to 7).
            foreach (DataRow dr in this.sfl.tableHistoricoVisitasPositivas(0, dataIni, dataFim).Rows)
            {
                retorno.Append(
                "800:" + "{" +
                    this.codEmpresa + "," +
                    this.codRep + "," +
                    Convert.ToString(dr[1]) + "," +
                    Converte.getStringSfl(dr[2]) + "," +
                    Converte.getStringSfl(dr[3]) + "," +
                    Converte.getStringSfl(dr[4]) + "," +
                    Converte.getDecimalComPonto(dr[5]) + "," +
                    Converte.getDateTimeSfl(dr[0]) + "," +
                    Converte.getStringSfl(dr[6]) + "," +
                    Converte.getDecimalComPonto(dr[7]) + "," +
                    Converte.getDecimalComPonto(dr[8]) +
                "}");
                retorno.Append(crlf);
            }
            return retorno;
        }

        /// <summary>
        /// método que pega os itenscomplemento
        /// </summary>
        /// <returns></returns>
        public StringBuilder getItemComplement()
        {
            // Returns the shared 220 builder filled by getItem; it is empty until getItem has run
            // on this instance.
            return this.retornoItemComplement;
        }

        /// <summary>
        /// método que é utilizado para gerar os itens e agregados
        /// </summary>
        /// <returns></returns>
        public StringBuilder getItem()
        {
            // Only the 200 records go into this returned builder; the 220 and 240 records go to
            // the shared fields.
            StringBuilder retorno = new StringBuilder();
            int codFam;
            List<int> listFamilia = new List<int>();

            // The item table is read once and the same row collection is walked three times, so
            // the 200, 220 and 240 outputs always come from the same rows.
            DataRowCollection drc = sfl.tableItem().Rows;
            foreach (DataRow dr in drc)
            {
                // Columns 0 to 10 form the item record. Columns 5 to 7 are written unformatted
                // through Convert.ToString.
                retorno.Append(
                    "200:" + "{" +
                        this.codEmpresa + "," +
                        Converte.getStringSfl(dr[0]) + "," +
                        Converte.getStringSfl(dr[1]) + "," +
                        Converte.getStringSfl(dr[2]) + "," +
                        Converte.getStringSfl(dr[3]) + "," +
                        Converte.getStringSfl(dr[4]) + "," +
                        Convert.ToString(dr[5]) + "," +
                        Convert.ToString(dr[6]) + "," +
                        Convert.ToString(dr[7]) + "," +
                        Converte.getDecimalComPonto(dr[8]) + "," +
                        Converte.getDecimalComPonto(dr[9]) + "," +
                        Converte.getStringSfl(dr[10]) +
                    "}"
                );
                retorno.Append(crlf);
            }

            // The 220 records reuse the item key from column 0 and add columns 11 to 18, all as
            // strings.
            foreach (DataRow dr in drc)
            {
                this.retornoItemComplement.Append(
                "220:" + "{" +
                    this.codEmpresa + "," +
                    Converte.getStringSfl(dr[0]) + "," +
                    Converte.getStringSfl(dr[11]) + "," +
                    Converte.getStringSfl(dr[12]) + "," +
                    Converte.getStringSfl(dr[13]) + "," +
                    Converte.getStringSfl(dr[14]) + "," +
                    Converte.getStringSfl(dr[15]) + "," +
                    Converte.getStringSfl(dr[16]) + "," +
                    Converte.getStringSfl(dr[17]) + "," +
                    Converte.getStringSfl(dr[18]) +
                "}"
                    );
                this.retornoItemComplement.Append(crlf);
            }
            foreach (DataRow dr in drc)
            {
                // Column 19 must convert to int, and there is no try/catch. A failure here leaves
                // the 220 records of this call already appended and the family builder partly
                // filled.
                codFam = Convert.ToInt32(dr[19]);
                // listFamilia is local, so families are deduplicated only within this call, and
                // the first row of each family supplies the description from column 20. For
                // example, rows with family codes 3, 5, 3 produce two 240 records. A second
                // getItem call appends the same families again.
                if (listFamilia.Contains(codFam) == false)
                {
                    this.retornoFamilia.Append("240:" + "{" + this.codEmpresa + "," + codFam + "," + Converte.getStringSfl(dr[20]) + "}"); //240:{2,1,'Família 1'}"
                    this.retornoFamilia.Append(crlf);
                    listFamilia.Add(codFam);
                }
            }
            return retorno;
        }

        /// <summary>
        /// método que retorna os emitentes
        /// </summary>
        /// <returns></returns>
        public StringBuilder getEmitente()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                // Each client row becomes one 010 record. Before that, its service hours (columns
                // 24 and 25) are normalized and its minimum order value is looked up separately.
                foreach (DataRow dr in sfl.tableClientes(0).Rows)
                {
                    //Valida os tempos de atendimento dos clientes
                    string horaInicioPrimario = Convert.ToString(dr[24]).Trim();
                    // Both hours are trimmed before the length checks, so surrounding blanks do
                    // not affect which padding case applies.
                    string horaFinalPrimario = Convert.ToString(dr[25]).Trim();

                    //Inicio
                    #region
                    if (horaInicioPrimario.Length == 1)
                        horaInicioPrimario = string.Format("0{0}:00", horaInicioPrimario);
                    else if (horaInicioPrimario.Length == 2)
                        horaInicioPrimario = string.Format("{0}:00", horaInicioPrimario);
                    else if (horaInicioPrimario.Length == 4 && horaInicioPrimario.Substring(2, 1).Equals(":"))
                        horaInicioPrimario = string.Format("{0}0", horaInicioPrimario);
                    else if (horaInicioPrimario.Length == 4 && horaInicioPrimario.Substring(1, 1).Equals(":"))
                        horaInicioPrimario = string.Format("0{0}", horaInicioPrimario);
                    #endregion
                    //Final
                    #region
                    if (horaFinalPrimario.Length == 1)
                        horaFinalPrimario = string.Format("0{0}:00", horaFinalPrimario);
                    else if (horaFinalPrimario.Length == 2)
                        horaFinalPrimario = string.Format("{0}:00", horaFinalPrimario);
                    else if (horaFinalPrimario.Length == 4 && horaFinalPrimario.Substring(2, 1).Equals(":"))
                        horaFinalPrimario = string.Format("{0}0", horaFinalPrimario);
                    else if (horaFinalPrimario.Length == 4 && horaFinalPrimario.Substring(1, 1).Equals(":"))
                        horaFinalPrimario = string.Format("0{0}", horaFinalPrimario);
                    #endregion


                    // The checks above pad the hours to HH:MM: 7 becomes 07:00, 14 becomes 14:00,
                    // 12:3 (colon at index 2) becomes 12:30, and 7:30 (colon at index 1) becomes
                    // 07:30. Any other length, such as a complete 08:15 or an empty value, is left
                    // unchanged.
                    horaInicioPrimario = Converte.getStringSfl(horaInicioPrimario);
                    horaFinalPrimario = Converte.getStringSfl(horaFinalPrimario);

                    // One extra lookup per client row, keyed by column 0 converted to int. The
                    // value takes the place of column 26, which the record does not read.
                    string valorPedidoMinimo = Converte.getDecimalComPonto(sfl.getValorPedidoMinimoCliente(Convert.ToInt32(dr[0])));

                    // Fields are not taken in column order: after column 43 come 56, 57, 51 and
                    // then 50, and columns 44 to 49 and 52 to 55 are not sent. The query must
                    // return at least 58 columns or the indexer throws, and the catch rewraps that
                    // error.
                    retorno.Append(
                    "010:" + "{" + this.codEmpresa + "," +
                    Convert.ToString(dr[0]) + "," +    //cod_emitente
                    Converte.getStringSfl(dr[1]) + "," +    //nome
                    Converte.getStringSfl(dr[2]) + "," +    //cei
                    Converte.getStringSfl(dr[3]) + "," +    //cgc
                    Converte.getStringSfl(dr[4]) + "," +    //inscest
                    Converte.getStringSfl(dr[5]) + "," +    //endereco
                    Converte.getStringSfl(dr[6]) + "," +    //bairro
                    Converte.getStringSfl(dr[7]) + "," +    //cidade
                    Converte.getStringSfl(dr[8]) + "," +    //estado
                    Converte.getStringSfl(dr[9]) + "," +    //cep
                    Converte.getStringSfl(dr[10]) + "," +   //ramal
                    Converte.getStringSfl(dr[11]) + "," +   //email
                    Converte.getStringSfl(dr[12]) + "," +   //pais
                    Converte.getStringSfl(dr[13]) + "," +
                    Convert.ToString(dr[14]) + "," +      //sit_espec
                    Convert.ToString(dr[15]) + "," +      //ins_munic
                    Convert.ToString(dr[16]) + "," +      //percenVenda
                    Converte.getDecimalComPonto(dr[17]) + "," +     //fator_ajuste
                    Converte.getDecimalComPonto(dr[18]) + "," +     //qtd_desconto
                    Converte.getDecimalComPonto(dr[19]) + "," +     //frete
                    Converte.getDecimalComPonto(dr[20]) + "," +     //cod_dda_principal
                    Converte.getStringSfl(dr[21]) + "," +     //tipo_atendimento
                    Converte.getStringSfl(dr[22]) + "," +     //bloqueado
                    Converte.getStringSfl(dr[23]) + "," +     //obsbloq
                    horaInicioPrimario + "," +    //hrmin_atend
                    horaFinalPrimario + "," +    //hrmax_atend
                    valorPedidoMinimo + "," +  //Valor pedido minimo 
                    Converte.getDecimalComPonto(dr[27]) + "," +     //cod_transpor
                    Converte.getStringSfl(dr[28]) + "," +     //faturamento_parcial
                    Converte.getStringSfl(dr[29]) + "," +     //transferencia_item
                    Converte.getStringSfl(dr[30]) + "," +     //embarcador
                    Converte.getStringSfl(dr[31]) + "," +      //amarra_canonegoc
                    Converte.getStringSfl(dr[32]) + "," +     //exibe_desc_resumo
                    Converte.getStringSfl(dr[33]) + "," +     //libera_disponibilidade
                    Converte.getStringSfl(dr[34]) + "," +     //envia_meta_rep
                    Converte.getStringSfl(dr[35]) + "," +     //tipo_cliente
                    Convert.ToString(dr[36]) + "," +     //mercado
                    Convert.ToString(dr[37]) + "," +     //default_portador
                    Convert.ToString(dr[38]) + "," +     //default_carteira_portador
                    Convert.ToString(dr[39]) + "," +     //carteira_habilitada
                    Convert.ToString(dr[40]) + "," +     //cond_pagto_habilitada
                    Converte.getDecimalComPonto(dr[41]) + "," +     //linha_credito   
                    Converte.getDecimalComPonto(dr[42]) + "," +     //pedido_unico   
                    Convert.ToString(dr[43]) + "," +     //carteira
                    Converte.getStringSfl(dr[56]) + "," +     //nrInsEstRetido
                    Converte.getStringSfl(dr[57]) + "," +     //nrInsEstRetidoUF
                    Convert.ToInt32(dr[51]) + "," +     //numIntegracao
                    Convert.ToInt32(dr[50]) +           //codMotivoEncerr
                    "}");
                    retorno.Append(crlf);

                }
                return retorno;

            }
            catch (Exception ex)
            {

                throw new Exception("Método getEmitente: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os emitentes
        /// </summary>
        /// <returns></returns>
        public StringBuilder getEmitenteBasico(string filtro)
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                List<int> clientes = new List<int>();
                // Client ids come from an ID=a,b,c entry in the filter. With an empty filter the
                // list stays empty and is passed to tableClientesBasico that way.
                this.concatenaFiltroString(filtro, ref clientes);

                foreach (DataRow dr in sfl.tableClientesBasico(clientes).Rows)
                {
                    // Column 0 is written unformatted and columns 1 to 7 are formatted as strings.
                    retorno.Append(
                    "912:" + "{" + this.codEmpresa + "," +
                    Convert.ToString(dr[0]) + "," +    //cod_emitente
                    Converte.getStringSfl(dr[1]) + "," +    //cod_matriz_rep
                    Converte.getStringSfl(dr[2]) + "," +    //encerrado
                    Converte.getStringSfl(dr[3]) + "," +    //motivo_encerrado
                    Converte.getStringSfl(dr[4]) + "," +    //cep
                    Converte.getStringSfl(dr[5]) + "," +    //municipio
                    Converte.getStringSfl(dr[6]) + "," +    //cod_rep
                    Converte.getStringSfl(dr[7]) +          //nome
                    "}"
                    );
                    retorno.Append(crlf);

                }
                return retorno;

            }
            catch (Exception ex)
            {

                throw new Exception("Método getEmitenteBasico: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna o limite de credito dos clientes
        /// </summary>
        /// <returns></returns>
        public StringBuilder getLimiteCredito()
        {
            StringBuilder retorno = new StringBuilder();
            // These accumulators are declared once and reset for each client row below.
            int numeroTipologia = 0, codEmitenteMatriz = 0, codEmitente = 0, codEmitenteFilial = 0;
            string codMatriz = string.Empty;
            decimal limiteCredito = new decimal(0), credUtilizado = new decimal(0), credMatrizFilho = new decimal(0);
            decimal valorTitulos = new decimal(0), valPedidos = new decimal(0);

            foreach (DataRow dr in sfl.tableClientesLimiteCredito(0).Rows)
            {
                // Per row: column 0 is the client, 1 the typology, 2 the code passed to
                // tableMatrizCliente, 3 the limit, 4 the used credit, and 5 is compared with 2 to
                // choose aggregation. These conversions throw on DBNull, and there is no
                // try/catch.
                codEmitente = Convert.ToInt32(dr[0]);
                codMatriz = Convert.ToString(dr[2]);
                numeroTipologia = Convert.ToInt32(dr[1]);
                limiteCredito = Convert.ToDecimal(dr[3]);
                credUtilizado = Convert.ToDecimal(dr[4]);
                codEmitenteMatriz = Convert.ToInt32(dr[5]);

                // Reset for each client, so totals never carry over between rows.
                credMatrizFilho = new decimal(0);
                valorTitulos = new decimal(0);
                valPedidos = new decimal(0);

                // Only typology 1 computes a balance; 2 and 5 send fixed large literals and 3 and
                // 4 send zero. For typology 1 the record sends the total and the total minus
                // titles minus orders, capped at the total. Example: total 1000, titles -50 and
                // orders 20 give 1030, so 1000 is sent; titles 300 and orders 200 give 500. The
                // balance can go below zero.
                if (numeroTipologia == 1)
                {
                    //envia meta e credito utilizado for cliente matriz, buscar valores filiais e limite tbm
                    if (codEmitenteMatriz == 2)
                    {
                        // When column 5 is 2, the total sums every row returned for the code in
                        // column 2. Each row adds its own limit plus used credit (columns 0 and
                        // 1), and the branch in column 2 adds its titles and open orders. The
                        // client's own columns 3 and 4 are not counted in this case.
                        foreach (DataRow matriz in sfl.tableMatrizCliente(codMatriz).Rows)
                        {
                            // Limit and used credit of each branch keep their cents; a null one
                            // counts as zero, as tableClientesLimiteCredito reads it.
                            credMatrizFilho += Convert.ToDecimal(matriz.IsNull(0) ? 0 : matriz[0]) + Convert.ToDecimal(matriz.IsNull(1) ? 0 : matriz[1]);
                            // For each branch, titles of type AN (compared after trimming) reduce
                            // the used amount and every other type increases it. Open orders
                            // always increase it.
                            codEmitenteFilial = Convert.ToInt32(matriz[2]);
                            // Crédito já utilizado filial
                            foreach (DataRow drTit in sfl.tableTituloCliente(codEmitenteFilial).Rows)
                            {
                                //tratamento para pagamento antecipado
                                if (Convert.ToString(drTit[1]).Trim().Equals("AN"))
                                    valorTitulos -= Convert.ToDecimal(drTit[0]);
                                else
                                    valorTitulos += Convert.ToDecimal(drTit[0]);
                            }
                            // Pedidos em aberto das filiais
                            foreach (DataRow drPed in sfl.tablePedVendaCliente(codEmitenteFilial).Rows)
                            {
                                valPedidos += Convert.ToDecimal(drPed[0]);
                            }
                        }
                        //Fim do foreach das filiais

                    }
                    else
                    {//Código na tipologia da matriz ou da filial

                        // Outside the aggregation case the total is the client's own limit plus
                        // used credit, and titles and orders are read for the client itself.
                        credMatrizFilho += limiteCredito + credUtilizado;

                        // Crédito já utilizado matriz
                        foreach (DataRow dr1 in sfl.tableTituloCliente(codEmitente).Rows)
                        {
                            //tratamento para pagamento antecipado
                            if (Convert.ToString(dr1[1]).Trim().Equals("AN"))
                                valorTitulos -= Convert.ToDecimal(dr1[0]);
                            else
                                valorTitulos += Convert.ToDecimal(dr1[0]);
                        }
                        // Pedidos em aberto da matriz
                        foreach (DataRow drPed in sfl.tablePedVendaCliente(codEmitente).Rows)
                        {
                            valPedidos += Convert.ToDecimal(drPed[0]);
                        }
                    }

                    //verificação de limite acima do padrão falso
                    if ((credMatrizFilho - valorTitulos - valPedidos) > credMatrizFilho)
                        retorno.Append("015:" + "{" + this.codEmpresa.ToString() + "," + codEmitente + "," + Converte.getDecimalComPonto(credMatrizFilho) + "," + Converte.getDecimalComPonto(credMatrizFilho) + "}");
                    else
                        retorno.Append("015:" + "{" + this.codEmpresa.ToString() + "," + codEmitente + "," + Converte.getDecimalComPonto(credMatrizFilho) + "," + Converte.getDecimalComPonto(credMatrizFilho - valorTitulos - valPedidos) + "}");
                }
                else if (numeroTipologia == 2)
                    retorno.Append("015:" + "{" + this.codEmpresa.ToString() + "," + codEmitente + ",999999999.99,999999999.99}");
                else if (numeroTipologia == 3)
                    retorno.Append("015:" + "{" + this.codEmpresa.ToString() + "," + codEmitente + ",0,0}");
                else if (numeroTipologia == 4)
                    retorno.Append("015:" + "{" + this.codEmpresa.ToString() + "," + codEmitente + ",0,0}");
                else if (numeroTipologia == 5)
                    retorno.Append("015:" + "{" + this.codEmpresa.ToString() + "," + codEmitente + ",888888888.88,888888888.88}");
                // A CRLF is appended for every row, so a typology outside 1 to 5 produces an empty
                // line and no 015 record.
                retorno.Append(crlf);
            }
            return retorno;

        }

        /// <summary>
        /// método que retorna os visita roteiro
        /// </summary>
        /// <returns></returns>
        public StringBuilder getVisitaRoteiro()
        {
            StringBuilder retorno = new StringBuilder();
            string lote = string.Empty;

            // Pega a data com o inicio do mês e fim do mês atual para enviar ao PALM
            DateTime dataInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The window covers the whole current month: day 1 through day 1 of the next month
            // minus one day. Both bounds are at midnight.
            DateTime dataFim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
            // One 017 record per row: an integer code from column 0 and the visit date in the
            // normal format.
            foreach (DataRow dr in sfl.tableVisitaRoteiro(dataInicio, dataFim).Rows)
            {
                retorno.Append(
                "017:" + "{" +
                    this.codEmpresa + "," +
                    Convert.ToInt32(dr[0]) + "," +      //codigo
                    Converte.getDateTimeSflFormatoNormal(dr[1]) + //data_visita
                    "}"
                    );
                retorno.Append(crlf);


            }
            return retorno;
        }

        /// <summary>
        /// método que retorna a disponibilidade dos itens
        /// </summary>
        /// <returns></returns>
        public StringBuilder getDisponibilidade()
        {
            StringBuilder retorno = new StringBuilder();

            // No try/catch, and columns are read by name, so the query must expose codEstabel,
            // itCodigo, disponibilidade and saldoMeta. A missing name throws ArgumentException.
            foreach (DataRow dr in sfl.tableDisponibilidade().Rows)
            {
                retorno.Append(
                "230:" + "{" +
                    this.codEmpresa + "," +
                    Convert.ToInt32(dr["codEstabel"]) + "," +
                    Converte.getStringSfl(dr["itCodigo"]) + "," +
                    Converte.getDecimalComPonto(dr["disponibilidade"]) + "," +
                    Converte.getDecimalComPonto(dr["saldoMeta"]) +
                    "}"
                );
                retorno.Append(crlf);
            }
            return retorno;

        }

        /// <summary>
        /// método que retorna os visita roteiro de acordo com filtro
        /// </summary>
        /// <returns></returns>
        public StringBuilder getVisitaRoteiroFiltro(string filtro)
        {
            StringBuilder retorno = new StringBuilder();

            DateTime dataIni, dataFim;
            int codEmpresa;

            // The default window is the current month, as in getVisitaRoteiro.
            dataIni = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dataFim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1).AddDays(-1);
            codEmpresa = 1;

            // Unlike getHistoricoVisitas, the filter is parsed even when empty (the parser then
            // returns at once). The company and database name are always overwritten afterwards,
            // falling back to company 1.
            this.concatenaFiltroString(filtro, ref dataIni, ref dataFim, ref codEmpresa);

            this.codEmpresa = codEmpresa;
            this.banco = this.codEmpresa == 1 ? "daldeno" : "cavalo";

            // Same query as getVisitaRoteiro over the filtered window, written with code 801
            // instead of 017.
            foreach (DataRow dr in sfl.tableVisitaRoteiro(dataIni, dataFim).Rows)
            {
                retorno.Append(
                "801:" + "{" +
                    this.codEmpresa + "," +
                    Convert.ToInt32(dr[0]) + "," +      //codigo
                    Converte.getDateTimeSflFormatoNormal(dr[1]) + //data_visita
                    "}"
                    );
                retorno.Append(crlf);


            }
            return retorno;
        }

        /// <summary>
        /// método que retorna o preço progressivo
        /// </summary>
        /// <returns></returns>
        public StringBuilder getPrecoProgressivo()
        {
            return new StringBuilder("");
        }

        /// <summary>
        /// método que retorna os pedidos
        /// </summary>
        /// <returns></returns>
        public StringBuilder getPedido()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                int codigo;
                string nrPedidoPalm;
                string sistema;
                foreach (DataRow dr in sfl.tablePedido(0).Rows)
                {
                    // Column 2 is the order code. It is written twice: as the order code and as
                    // the sequence field near the end.
                    codigo = Convert.ToInt32(dr[2]);

                    // By default the device order number is the formatted empty string. It is
                    // replaced only when the note contains the device marker.
                    nrPedidoPalm = Converte.getStringSfl("");
                    // The order's origin is read from the note in column 6. The device marker
                    // gives one system name and extracts the number, the web marker gives Web, and
                    // anything else gives the third name.
                    if (Convert.ToString(dr[6]).IndexOf("Pedido PALM") != -1)
                    {
                        sistema = "SFL";
                        // The number is the 22 characters that start 14 positions after the
                        // marker, i.e. 3 characters past its 11-character text. A shorter note
                        // makes Substring throw ArgumentOutOfRangeException, which the catch
                        // rewraps.
                        nrPedidoPalm = Converte.getStringSfl(Convert.ToString(dr[6]).Substring(Convert.ToString(dr[6]).IndexOf("Pedido PALM") + 14, 22));
                    }
                    else if (Convert.ToString(dr[6]).IndexOf("Pedido WEB") != -1)
                    {
                        sistema = "Web";
                    }
                    else
                    {
                        sistema = "Datasul";
                    }

                    nrPedidoPalm = Converte.getStringSfl(nrPedidoPalm);
                    sistema = Converte.getStringSfl(sistema);

                    // Date and time come from the server clock when the record is built, not from
                    // the order. Hour and minute are joined without zero padding, so 9:05 is
                    // written as 9:5. The last field is a fixed 0.
                    retorno.Append(
                    "701:" + "{" + this.codEmpresa + "," +
                    Convert.ToInt32(dr[2]) + "," +      //cod_pedido
                    nrPedidoPalm + "," +
                    sistema + "," +
                    Converte.getStringSfl("") + "," +
                    Converte.getStringSfl(DateTime.Now.ToString("yyyyMMdd")) + "," +
                    Converte.getStringSfl(DateTime.Now.Hour + ":" + DateTime.Now.Minute) + "," +
                    Convert.ToInt32(dr[0]) + "," +  //cod_emitente
                    Converte.getDecimalComPonto(dr[1]) + "," +  //perc_desconto
                    codigo + "," +  //cod_seq_pedido
                    Converte.getStringSfl(dr[3]) + "," +    //estabelecimento
                    Converte.getDecimalComPonto(dr[4]) + "," +  //cond_pagto
                    Converte.getDateTimeSflFormatoNormal(dr[5]) + "," +  //dt_entrega
                    0 +  //min_fat_fechado
                    "}"
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getPedido: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna os itens do pedido
        /// </summary>
        /// <returns></returns>
        public StringBuilder getItemPedido()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableItemPedido(0).Rows)
                {
                    // Columns 0 and 4 must convert to int; the quantities and amounts are
                    // formatted as decimals.
                    retorno.Append(
                    "702:" + "{" + this.codEmpresa + "," +
                    Convert.ToInt32(dr[0]) + "," +      //cod_pedido
                    Converte.getStringSfl(dr[1]) + "," +    //item_codigo
                    Converte.getDecimalComPonto(dr[2]) + "," +  //qtd_caixa
                    Converte.getDecimalComPonto(dr[3]) + "," +  //quantidade
                    Convert.ToInt32(dr[4]) + "," +  //seq_pedido
                    Converte.getDecimalComPonto(dr[5]) + "," +  //preco_unitario
                    Converte.getDecimalComPonto(dr[6]) + //total
                    "}"
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getItemPedido: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna as devoluções
        /// </summary>
        /// <returns></returns>
        public StringBuilder getDevolucao()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                foreach (DataRow dr in sfl.tableDevolucao().Rows)
                {
                    // Return records carry no company field; each starts directly with the order
                    // code.
                    retorno.Append(
                    "703:" + "{" +
                    Convert.ToInt32(dr[0]) + "," +      //cod_pedido
                    Converte.getStringSfl(dr[1]) + "," +    //descricao
                    Converte.getStringSfl(dr[2]) + "," +    //setor
                    Converte.getDecimalComPonto(dr[3]) + "," +  //qtd_caixa
                    Converte.getDecimalComPonto(dr[4]) + "," +  //quantidade
                    Converte.getDateTimeSflFormatoNormal(dr[5]) + "," +  //dt_cancel
                    Converte.getStringSfl(dr[6]) + //tipo
                    "}"
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getDevolucao: " + ex.Message);
            }
        }

        /// <summary>
        /// método que retorna o registro GPS de acordo com o arquivo
        /// </summary>
        /// <param name="arq">Arquvio com a seguinte sitaxe:
        /// Registro: 910 = Coordenadas, 911 = Eventos
        /// Parametro: AQUI O PARAMETRO IRÁ ASER OS FILTROS SEPARADOS PELOR '|'
        /// exemplo: 910|param1|param2|param3
        /// DI=<data inicial>
        /// DF=<data final>
        /// PR=<Precisão>
        /// EMP=<Empresa>
        /// </param>
        /// <returns>Retorna o registro de acordo com os registros, como mostra abaixo entre aspas:
        /// 910:{codVendedor, data_hora, 'it-codigo', valor, 'Origem'}
        /// 911:{codVendedor, data_hora, 'it-codigo', 'valor', 'Origem'}
        ///        
        /// </returns>
        public StringBuilder getGps(string arq)
        {//040|DI=23/12/2012|DF=24/12/2012|PR=00|EMP=1

            StringBuilder retorno = new StringBuilder();
            // The first three characters choose the record type: 910 for coordinates, 911 for
            // events. Anything else returns an empty builder, and input shorter than three
            // characters throws.
            string reg = arq.Substring(0, 3);
            // Defaults kept when the filter lacks DI or DF.
            DateTime dataIni = new DateTime(1900, 1, 1);
            DateTime dataFim = new DateTime(1900, 1, 1);
            int empresa = 1;
            int precisao = 0;
            arq = arq + "EMP=1|";
            // The five-argument overload is used because it also reads PR. For
            // 910|DI=<date>|DF=<date>|PR=05 the leading 910 entry matches no key and is ignored,
            // and precisao becomes 5.
            this.concatenaFiltroString(arq, ref dataIni, ref dataFim, ref precisao, ref empresa);
            string bancoAux = "daldeno";

            if (reg.Equals("910"))
                return getGpsCoordenada(dataIni, dataFim, precisao);
            else if (reg.Equals("911"))
                return getGpsEvento(dataIni, dataFim);

            return new StringBuilder();
        }

        /// <summary>
        /// Método que retorna a coordenada para ser gravada no PALM
        /// </summary>
        /// <param name="dataIni"></param>
        /// <param name="dataFim"></param>
        /// <param name="precisao"></param>
        /// <returns></returns>
        public StringBuilder getGpsCoordenada(DateTime dataIni, DateTime dataFim, int precisao)
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                // The builder starts with a CRLF, so the output opens with an empty line, and an
                // empty result is a single CRLF.
                retorno.Append(crlf);


                foreach (DataRow dr in sfl.tableGpsCoordenada(dataIni, dataFim, precisao).Rows)
                {//910:{codVendedor:automatico, data_hora, 'it-codigo', 'valor', 'Origem'}

                    // Column 2 is turned into text and its first 8 characters are taken as the
                    // time, e.g. 08:15:30 from 08:15:30.1234. The text must be at least 8
                    // characters long or Substring throws.
                    retorno.Append(
                "910:" + "{" +
                    Convert.ToInt32(dr[0]) + "," +      //codRep
                    Converte.getDateTimeSflFormatoNormal(dr[1]) + "," + //data
                    Converte.getStringSfl(dr[2].ToString().Substring(0, 8)) + "," + //hora
                    Converte.getDecimalComPonto(dr[3]) + "," + //latitude
                    Converte.getDecimalComPonto(dr[4]) + "," + //longitude
                    Converte.getDecimalComPonto(dr[5]) + //precisao
                    "}"
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getGpsCoordenada: " + ex.Message);
            }
        }

        /// <summary>
        /// Método que retorn o evento para ser gravado no PALM
        /// </summary>
        /// <param name="dataIni"></param>
        /// <param name="dataFim"></param>
        /// <returns></returns>
        public StringBuilder getGpsEvento(DateTime dataIni, DateTime dataFim)
        {
            try
            {
                StringBuilder retorno = new StringBuilder();
                // Starts with a CRLF, as the coordinate output does.
                retorno.Append(crlf);

                foreach (DataRow dr in sfl.tableGpsEvento(dataIni, dataFim).Rows)
                {//911:{codVendedor:automatico, data_hora, 'it-codigo', 'valor', 'Origem'}

                    // Same time slicing as the coordinates; then the item code and origin are
                    // formatted as strings.
                    retorno.Append(
                "911:" + "{" +
                    Convert.ToInt32(dr[0]) + "," +      //codRep
                    Converte.getDateTimeSflFormatoNormal(dr[1]) + "," + //data
                    Converte.getStringSfl(dr[2].ToString().Substring(0, 8)) + "," +
                    Converte.getStringSfl(dr[3]) + "," + //itCodigo
                    Converte.getStringSfl(dr[4]) + //origem
                    "}"
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getGpsEvento: " + ex.Message);
            }
        }

        /// <summary>
        /// Método que retorna os dados das cidades dos clients para ser gravado no PALM
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCadClientesCidades()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();

                foreach (DataRow dr in sfl.tableCadClientesCidades().Rows)
                {
                    // City and postal code, both formatted as strings.
                    retorno.Append(
                "870:" + "{" + this.codEmpresa + "," +
                    Converte.getStringSfl(dr[0]) + "," + //cidade
                    Converte.getStringSfl(dr[1]) + "}"  //cep
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCadClientesCidades: " + ex.Message);
            }
        }

        /// <summary>
        /// Método que retorna os dados dos canais de venda dos clients para ser gravado no PALM
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCadClientesCanal()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();

                foreach (DataRow dr in sfl.tableCadClientesCanal().Rows)
                {
                    // Channel code and description, both formatted as strings.
                    retorno.Append(
                "871:" + "{" + this.codEmpresa + "," +
                    Converte.getStringSfl(dr[0]) + "," +    //canal
                    Converte.getStringSfl(dr[1]) + "}"      //descricao
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCadClientesCidades: " + ex.Message);
            }
        }

        /// <summary>
        /// Método que retorna os dados dos sub-canais de venda dos clients para ser gravado no PALM
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCadClientesSubCanal()
        {
            try
            {
                StringBuilder retorno = new StringBuilder();

                foreach (DataRow dr in sfl.tableCadClientesSubCanal().Rows)
                {
                    // Channel, sub-channel and description, all formatted as strings.
                    retorno.Append(
                "872:" + "{" + this.codEmpresa + "," +
                    Converte.getStringSfl(dr[0]) + "," + //canal
                    Converte.getStringSfl(dr[1]) + "," +    //sub-canal
                    Converte.getStringSfl(dr[2]) + "}"      //descricao
                    );
                    retorno.Append(crlf);
                }
                return retorno;
            }
            catch (Exception ex)
            {

                throw new Exception("Método getCadClientesCidades: " + ex.Message);
            }
        }

        /// <summary>
        /// Método que retorna os dados da capacidade de compra dos clients para ser gravado no PALM
        /// </summary>
        /// <returns></returns>
        public StringBuilder getCapacidadeCompra()
        {
            // Four fixed capacity bands, codes P, M, G and S, each prefixed with the current
            // company code. The band code field starts with a space after the comma.
            StringBuilder retorno = new StringBuilder();

            //tipo
            retorno.Append("873:" + "{" + this.codEmpresa + "," + " 'P','0 a 120 mil'}");
            retorno.Append(crlf);
            retorno.Append("873:" + "{" + this.codEmpresa + "," + " 'M','121 a 300 mil'}");
            retorno.Append(crlf);
            retorno.Append("873:" + "{" + this.codEmpresa + "," + " 'G','301 a 600 mil'}");
            retorno.Append(crlf);
            retorno.Append("873:" + "{" + this.codEmpresa + "," + " 'S','601 mil +'}");
            retorno.Append(crlf);

            return retorno;
        }

        /// <summary>
        /// Método para atualizar registro vindo do Palm com a visita negativa
        /// </summary>
        /// <param name="regVisita"></param>
        /// <returns></returns>
        public StringBuilder setVisitaNegativa(string regVisita, int codRep)
        {
            StringBuilder retorno = new StringBuilder();
            sflVisitaNegativa visita;
            // Parsing happens outside the try, so a malformed record throws to the caller. A
            // failure during insertion instead returns an empty builder and no acknowledgement.
            this.converteVisitaNegativa(regVisita, out visita);

            try
            {
                // Company 2 selects one database name and any other value selects the other. The
                // codRep argument, not the field, is passed to the insert.
                string banco = visita.codEmpresa == 2 ? "cavalo" : "daldeno";

                inp.insertVisitaNegativa(visita, codRep, banco);
                // The 901 acknowledgement echoes the 22-character visit id sliced from the record,
                // padding included.
                retorno.Append("901:{" + Converte.getStringSfl(visita.idVisita) + "}" + crlf);
                return retorno;
            }
            catch (Exception)
            {
                return new StringBuilder(string.Empty);
            }
        }

        /// <summary>
        /// Método para atualizar registro vindo do Palm com o Novo Cliente
        /// </summary>
        /// <param name="regNovoCliente"></param>
        /// <param name="regReferBancaria"></param>
        /// <param name="regSocios"></param>
        /// <param name="regFornecedores"></param>
        /// <returns></returns>
        public StringBuilder setNovoCliente(string regNovoCliente, string[] regReferBancaria, string[] regSocios, string[] regFornecedores)
        {
            return new StringBuilder("");
        }

        /// <summary>
        /// setPedido uses this result to decide whether an item's availability is enforced.
        /// </summary>
        public bool validaMetaEstoque(int codRep, string itCodigo, DateTime periodo, string banco)
        {
            return sfl.getValidaMetaEstoque(codRep, itCodigo, periodo, banco);
        }

        /// <summary>
        /// Método para atualizar registro vindo do Palm do pedido 
        /// </summary>
        /// <param name="regPedido"></param>
        /// <param name="regItemPedido"></param>
        /// <returns></returns>
        public List<string> setPedido(string regPedido, List<string> regItemPedido, string infoConexao, int codRep, bool somenteValida)
        {
            List<string> retorno = new List<string>();

            sflPedido pedido;
            sflItemPedido[] itemPedido;

            decimal disponivel = 0;
            string[] regItensPedido = new string[regItemPedido.Count];
            bool podeGravar = true;
            string banco;

            List<sflResponse> response = new List<sflResponse>();

            //valida se todos os itens podem ser gravados
            for (int i = 0; i < regItemPedido.Count; i++)
                regItensPedido[i] = regItemPedido[i];

            // The list is copied into an array because convertePedido takes string[]. Parsing is
            // outside the try, so bad fixed-width input throws to the caller.
            this.convertePedido(regPedido, regItensPedido, out pedido, out itemPedido);

            try
            {
                // Same mapping as in setVisitaNegativa: company 2 picks one database name and any
                // other value the other.
                banco = pedido.codEmpresa == 2 ? "cavalo" : "daldeno";

                foreach (sflItemPedido iPed in itemPedido)
                {
                    disponivel = 0;

                    // When getValidaMetaGerente is true, availability is checked for the manager
                    // code from getCodigoGerente with the last flag true; otherwise for the codRep
                    // argument with false.
                    if (sfl.getValidaMetaGerente())
                        sfl.validaPedidoLeapi008a(banco, pedido.codEstabel, iPed.itCodigo, sfl.getCodigoGerente(), pedido.dataEntrega, pedido.nrPedidoCliente, true, out disponivel);
                    else
                        sfl.validaPedidoLeapi008a(banco, pedido.codEstabel, iPed.itCodigo, codRep, pedido.dataEntrega, pedido.nrPedidoCliente, false, out disponivel);

                    // An item fails only when the check applies to it and the available amount is
                    // strictly below the kilograms ordered. Example: 80 available and 100 ordered
                    // fails; 100 available and 100 ordered passes.
                    if (this.validaMetaEstoque(codRep, iPed.itCodigo, pedido.dataEntrega, banco) && disponivel < iPed.qtdKg)
                    {
                        response.Add(new sflResponse
                        {
                            idPedido = iPed.idPedido,
                            sequencia = iPed.sequencia,
                            itCodigo = iPed.itCodigo,
                            mensagem = "Item indisponível em estoque/meta",
                            tipo = "E",
                            disp = disponivel,
                            qtdItem = iPed.qtdKg
                        });

                        // One failing item blocks the whole order, but the loop continues so that
                        // every item still gets a response.
                        podeGravar = false;
                    }
                    else
                    {
                        response.Add(new sflResponse
                        {
                            idPedido = iPed.idPedido,
                            sequencia = iPed.sequencia,
                            itCodigo = iPed.itCodigo,
                            mensagem = "Pré validação de meta estoque ok",
                            tipo = "C",
                            disp = disponivel,
                            qtdItem = iPed.qtdKg
                        });
                    }
                }

                // Responses follow item order. If the order is accepted, the last field is
                // available minus ordered (100 and 30 give 70). If any item failed, every line,
                // passing ones included, shows the raw available amount.
                foreach (sflResponse sflresponse in response)
                {
                    if (podeGravar)
                        retorno.Add("900:" + "{" + Converte.getStringSfl(sflresponse.idPedido) + "," + Converte.getStringSfl(sflresponse.sequencia) + "," + Converte.getStringSfl(sflresponse.itCodigo) + "," + Converte.getStringSfl(sflresponse.mensagem) + "," + Converte.getStringSfl(sflresponse.tipo) + "," + Converte.getDecimalComPonto(sflresponse.disp - sflresponse.qtdItem) + "}" + crlf);
                    else
                        retorno.Add("900:" + "{" + Converte.getStringSfl(sflresponse.idPedido) + "," + Converte.getStringSfl(sflresponse.sequencia) + "," + Converte.getStringSfl(sflresponse.itCodigo) + "," + Converte.getStringSfl(sflresponse.mensagem) + "," + Converte.getStringSfl(sflresponse.tipo) + "," + Converte.getDecimalComPonto(sflresponse.disp) + "}" + crlf);
                }

                if (podeGravar)
                {
                    // With somenteValida true the order is validated and acknowledged but not
                    // inserted.
                    if (somenteValida == false)//adequado para repgestao que a inserção será depois
                    {
                        inp.insertPedido(pedido, itemPedido, codRep, banco);
                    }

                }

                // The 901 acknowledgement is added whenever all items passed, including when
                // somenteValida skipped the insert.
                if (podeGravar)
                    retorno.Add("901:{" + Converte.getStringSfl(pedido.idPedido) + "}" + crlf);


                return retorno;
            }
            catch (Exception)
            {
                // Any exception during validation or insertion discards the responses collected so
                // far and returns an empty list.
                return new List<string>();
            }
        }

        /// <summary>
        /// Método para gravar as coordenada e eventos enviados do Palm
        /// </summary>
        /// <param name="registro"></param>
        public void setGps(string registro)
        {

            // All GPS records go to the same fixed database name, whatever the company.
            string banco = "daldeno";

            // The prefix chooses the record kind; input that starts with neither prefix writes
            // nothing. Input shorter than 12 characters throws here, even when it starts with the
            // 8-character event prefix.
            if (registro.Substring(0, 12).Equals("Coordenadas="))
            {
                registro = registro.Substring(12);
                // Entries end with '}', and empty pieces, such as the one after the final '}', are
                // skipped. Fields inside an entry are separated by '_'.
                string[] codigos = registro.Split('}');
                List<sflCoordenada> coordenada = new List<sflCoordenada>();
                DateTime dataGerar = new DateTime();

                for (int i = 0; i < codigos.Length; i++)
                {                    
                    if (!codigos[i].Equals(""))
                    {
                        string[] dado = codigos[i].Split('_');
                        sflCoordenada dadoCoordenada = new sflCoordenada();

                        // The first field is longitude with its first character dropped and the
                        // second is latitude, the reverse of the 910 output order. Dots become
                        // commas before Convert.ToDecimal, which uses the current culture, so the
                        // intended value results only under a comma-decimal culture.
                        dadoCoordenada.longitude = Convert.ToDecimal(dado[0].Substring(1).Replace('.', ','));
                        dadoCoordenada.latitude = Convert.ToDecimal(dado[1].Replace('.', ','));
                        dadoCoordenada.precisao = Convert.ToDecimal(dado[2].Replace('.', ','));
                        dadoCoordenada.provider = Convert.ToString(dado[3]);
                        // The date field is parsed by getDateTimeSfl2, turned back into short-date
                        // text and joined with the time in field 5. Both that formatting and
                        // Convert.ToDateTime use the current culture.
                        dataGerar = Converte.getDateTimeSfl2(dado[4].ToString());
                        dadoCoordenada.data = Convert.ToDateTime(dataGerar.ToShortDateString() + " " + dado[5].ToString());
                        // Every coordinate is tagged with the representative code set in the
                        // constructor.
                        dadoCoordenada.codRep = codRep;

                        coordenada.Add(dadoCoordenada);
                    }

                }

                // All entries are parsed before any insert, so a malformed entry throws before
                // anything is written.
                foreach (sflCoordenada coordenadaInserir in coordenada)
                {
                    inp.insertCoordenada(coordenadaInserir, coordenadaInserir.codRep, banco);
                }
            }
            else if (registro.Substring(0, 8).Equals("Eventos="))
            {
                registro = registro.Substring(8);
                string[] codigos = registro.Split('}');
                List<sflEvento> evento = new List<sflEvento>();
                DateTime dataGerar = new DateTime();

                for (int i = 0; i < codigos.Length; i++)
                {
                    if (!codigos[i].Equals(""))
                    {
                        string[] dado = codigos[i].Split('_');
                        sflEvento dadoEvento = new sflEvento();

                        // Events have four fields: origin (first character dropped, quotes
                        // removed), value (quotes removed), date and time.
                        dadoEvento.origem = Convert.ToString(dado[0].Substring(1).Replace("'", ""));
                        dadoEvento.valor = Convert.ToString(dado[1].Replace("'", ""));
                        dataGerar = Converte.getDateTimeSfl2(dado[2].ToString());
                        dadoEvento.data = Convert.ToDateTime(dataGerar.ToShortDateString() + " " + dado[3].ToString());
                        dadoEvento.codRep = codRep;

                        evento.Add(dadoEvento);
                    }

                }

                // As with coordinates, inserts start only after every entry has parsed.
                foreach (sflEvento eventoInserir in evento)
                {
                    inp.insertEvento(eventoInserir, eventoInserir.codRep, banco);
                }
            }




        }

        /// <summary>
        /// Método usado para pegar o log do pedido
        /// </summary>
        /// <param name="codRep"></param>
        /// <param name="request"></param>
        /// <param name="reg"></param>
        public void setLog(int codRep, string request, string reg)
        {
            // The call is forwarded to the order-log writer without changes.
            inp.insertLogPedido(codRep, request, reg);
        }

        /// <summary>
        /// Converte o registro do pedido e dos itens vindos do Palm
        /// </summary>
        /// <param name="regPedido"></param>
        /// <param name="regItemPedido"></param>
        /// <param name="pedido"></param>
        /// <param name="itemPedido"></param>
        public void convertePedido(string regPedido, string[] regItemPedido, out sflPedido pedido, out sflItemPedido[] itemPedido)
        {
            // tamanhoControle is the running offset. It starts at 2, so the first two characters
            // are skipped, and each Substring call advances it by the previous field's width
            // through the += in its argument.
            int tamanhoControle = 2, qtdItensPedido = 0;
            string item;

            // Pads with spaces to at least 497 characters. The fields end at offset 494, so a
            // short record can still be sliced and its optional trailing fields read as blanks.
            while (regPedido.Length <= 496)
                regPedido += " ";

            sflPedido pedidoAux = new sflPedido();
            // Offsets: id 2-23, order date 24, time 34, establishment 39, client 42, form 47,
            // condition 48, discount 51, delivery place 56, delivery date 68, the two delivery
            // times 78 and 83, amounts 88, 100 and 112, notes 124 and 274, client order number
            // 424, company 434, latitude 435, longitude 465.
            pedidoAux.idPedido = regPedido.Substring(tamanhoControle, 22);
            pedidoAux.dataPedido = Converte.getDateTimeSfl2(regPedido.Substring(tamanhoControle += 22, 10));
            pedidoAux.horaPedido = regPedido.Substring(tamanhoControle += 10, 5);
            pedidoAux.codEstabel = regPedido.Substring(tamanhoControle += 5, 3);
            // Convert.ToInt32 accepts surrounding spaces, but an all-blank numeric field, such as
            // a padded one, throws FormatException.
            pedidoAux.codEmitente = Convert.ToInt32(regPedido.Substring(tamanhoControle += 3, 5));
            pedidoAux.codFormaPagto = Convert.ToInt32(regPedido.Substring(tamanhoControle += 5, 1));
            pedidoAux.codCondPagto = Convert.ToInt32(regPedido.Substring(tamanhoControle += 1, 3));
            // Decimal fields change dots to commas and are then parsed with the current culture.
            pedidoAux.percDescFin = Convert.ToDecimal(regPedido.Substring(tamanhoControle += 3, 5).Replace('.', ','));
            pedidoAux.localEntrega = regPedido.Substring(tamanhoControle += 5, 12);
            pedidoAux.dataEntrega = Converte.getDateTimeSfl2(regPedido.Substring(tamanhoControle += 12, 10));
            pedidoAux.horaEntregaInicio = regPedido.Substring(tamanhoControle += 10, 5);
            pedidoAux.horaEntregaFinal = regPedido.Substring(tamanhoControle += 5, 5);
            pedidoAux.valTotMercadoria = Convert.ToDecimal(regPedido.Substring(tamanhoControle += 5, 12).Replace('.', ','));
            pedidoAux.valDesconto = Convert.ToDecimal(regPedido.Substring(tamanhoControle += 12, 12).Replace('.', ','));
            pedidoAux.valTotPedido = Convert.ToDecimal(regPedido.Substring(tamanhoControle += 12, 12).Replace('.', ','));
            // Text fields keep their padding, since nothing here trims them.
            pedidoAux.obsPedido = regPedido.Substring(tamanhoControle += 12, 150);
            pedidoAux.obsNfe = regPedido.Substring(tamanhoControle += 150, 150);
            // nrPedidoCliente keeps any trailing spaces; setPedido passes it unchanged to the
            // availability check.
            pedidoAux.nrPedidoCliente = regPedido.Substring(tamanhoControle += 150, 10);
            pedidoAux.codEmpresa = Convert.ToInt32(regPedido.Substring(tamanhoControle += 10, 1));
            // A blank coordinate becomes 0. Otherwise the untrimmed 30-character slice is
            // converted, and Convert.ToDecimal accepts the surrounding spaces.
            pedidoAux.latitude = Convert.ToDecimal(regPedido.Substring(tamanhoControle += 1, 30).Replace('.', ',').Trim().Equals("") ? "0" : regPedido.Substring(tamanhoControle, 30).Replace('.', ','));
            pedidoAux.longitude = Convert.ToDecimal(regPedido.Substring(tamanhoControle += 30, 30).Replace('.', ',').Trim().Equals("") ? "0" : regPedido.Substring(tamanhoControle, 30).Replace('.', ','));

            pedido = pedidoAux;
            // Item records are not padded, so each must be at least 90 characters long or
            // Substring throws.
            itemPedido = new sflItemPedido[regItemPedido.Length];

            foreach (string iPed in regItemPedido)
            {
                // The offset is reset to 2 for each item record.
                tamanhoControle = 2;

                item = iPed;

                itemPedido[qtdItensPedido] = new sflItemPedido();
                // Item layout: id 2-23, sequence 24-27, item code 28-33, boxes 34-38, kilograms
                // 39-48, unit price 49-58, total 59-68, price table 69-76, price type 77,
                // dataValidade 78-87, unFatur 88-89.
                itemPedido[qtdItensPedido].idPedido = item.Substring(tamanhoControle, 22);
                itemPedido[qtdItensPedido].sequencia = Convert.ToInt32(item.Substring(tamanhoControle += 22, 4));
                itemPedido[qtdItensPedido].itCodigo = item.Substring(tamanhoControle += 4, 6);
                itemPedido[qtdItensPedido].qtdCaixa = Convert.ToInt32(item.Substring(tamanhoControle += 6, 5));
                itemPedido[qtdItensPedido].qtdKg = Convert.ToDecimal(item.Substring(tamanhoControle += 5, 10).Replace('.', ','));
                itemPedido[qtdItensPedido].precoUnitario = Convert.ToDecimal(item.Substring(tamanhoControle += 10, 10).Replace('.', ','));
                itemPedido[qtdItensPedido].total = Convert.ToDecimal(item.Substring(tamanhoControle += 10, 10).Replace('.', ','));
                itemPedido[qtdItensPedido].codTabPre = item.Substring(tamanhoControle += 10, 8);
                itemPedido[qtdItensPedido].tipoPreco = item.Substring(tamanhoControle += 8, 1);
                itemPedido[qtdItensPedido].dataValidade = Converte.getDateTimeSfl2(item.Substring(tamanhoControle += 1, 10));
                itemPedido[qtdItensPedido].unFatur = item.Substring(tamanhoControle += 10, 2);

                // The array has one slot per input string, and this index walks them in input
                // order.
                qtdItensPedido++;
            }
        }

        /// <summary>
        /// Converte o registro de visita negativa vindo do Palm
        /// </summary>
        /// <param name="regVisita"></param>
        /// <param name="visita"></param>
        public void converteVisitaNegativa(string regVisita, out sflVisitaNegativa visita)
        {
            // The offset starts at 2, as in convertePedido.
            int tamanhoControle = 2;

            // Pads to at least 259 characters. The fields end at offset 257: date 2, time 12,
            // client 17, reason 22, note 25-174, company 175, visit id 176-197, latitude 198,
            // longitude 228.
            while (regVisita.Length <= 258)
                regVisita += " ";

            sflVisitaNegativa visitaNegativa = new sflVisitaNegativa();
            visitaNegativa.data = Converte.getDateTimeSfl2(regVisita.Substring(tamanhoControle, 10));
            visitaNegativa.hora = regVisita.Substring(tamanhoControle += 10, 5);
            // A blank client, reason or company field throws FormatException; only the coordinates
            // get a blank-to-zero fallback.
            visitaNegativa.codEmitente = Convert.ToInt32(regVisita.Substring(tamanhoControle += 5, 5));
            visitaNegativa.codMotivo = Convert.ToInt32(regVisita.Substring(tamanhoControle += 5, 3));
            visitaNegativa.obsAdicional = regVisita.Substring(tamanhoControle += 3, 150);
            visitaNegativa.codEmpresa = Convert.ToInt32(regVisita.Substring(tamanhoControle += 150, 1));
            visitaNegativa.idVisita = regVisita.Substring(tamanhoControle += 1, 22);
            visitaNegativa.latitude = Convert.ToDecimal(regVisita.Substring(tamanhoControle += 22, 30).Replace('.', ',').Trim().Equals("") ? "0" : regVisita.Substring(tamanhoControle, 30).Replace('.', ','));
            visitaNegativa.longitude = Convert.ToDecimal(regVisita.Substring(tamanhoControle += 30, 30).Replace('.', ',').Trim().Equals("") ? "0" : regVisita.Substring(tamanhoControle, 30).Replace('.', ','));

            visita = visitaNegativa;
        }

        /// <summary>
        /// Metodo que trata o filtro dos paramentros de de até, para ser utilizado nas querys
        /// Foi desenvolvido pensando em datainicio, datafim e empresa, caso forem passados outros valores no filtro
        /// o metodo foi formatado para receber uma ilimnitade de paramentros, bastando assim alterar o método.
        /// 
        /// PARAMETROS DE ENTRADA NO REGISTRO
        /// Registro: 910 = Coordenadas, 911 = Eventos
        /// Parametro: AQUI O PARAMETRO IRÁ ASER OS FILTROS SEPARADOS PELOR '|'
        /// exemplo: 910|param1|param2|param3
        /// DI=<data inicial>
        /// DF=<data final>        
        /// </summary>
        /// <param name="parEntrada">A parametro tem a esecificação para saber qual o filtro usado para cada parametro.
        /// exemplo: param1|param2|param3
        /// param1: De
        /// param2: Até
        /// param3: Empresa
        /// parPrecisao: GPS    
        public void concatenaFiltroString(string parEntrada, ref DateTime dataIni, ref DateTime dataFim, ref int codEmpresa)
        {
            // Dates are parsed with a format info whose short date pattern is dd/MM/yyyy, so a
            // day-first date is expected.
            DateTimeFormatInfo dateInfo = new DateTimeFormatInfo();
            dateInfo.ShortDatePattern = "dd/MM/yyyy";
            // Empty input leaves every ref value at the caller's default; null input throws.
            if (parEntrada.Equals(""))
                return;

            // Entries are split on '|'. A later entry with the same key overrides an earlier one,
            // and unknown entries are ignored.
            string[] filtro = parEntrada.Split('|');

            for (int i = 0; i < filtro.Length; i++)
            {
                string aux = filtro[i];

                // Empty pieces, such as after a trailing '|', are skipped. Every other entry needs
                // at least three characters or a Substring throws.
                if (aux.Equals(""))
                    continue;

                // DI and DF take exactly the 10 characters after their 3-character prefix, so the
                // entry must be at least 13 characters long. EMP reads one digit after EMP=, so
                // EMP=12 gives company 1.
                if (aux.Substring(0, 2).Equals("DI"))
                    dataIni = DateTime.Parse(aux.Substring(3, 10), dateInfo);
                else if (aux.Substring(0, 2).Equals("DF"))
                    dataFim = DateTime.Parse(aux.Substring(3, 10), dateInfo);
                else if (aux.Substring(0, 3).Equals("EMP"))
                    codEmpresa = Convert.ToInt32(aux.Substring(4, 1));

            }
        }

        /// <summary>
        /// Metodo que trata o filtro dos paramentros de de até, para ser utilizado nas querys
        /// Foi desenvolvido pensando em datainicio, datafim e empresa, caso forem passados outros valores no filtro
        /// o metodo foi formatado para receber uma ilimnitade de paramentros, bastando assim alterar o método.
        /// 
        /// PARAMETROS DE ENTRADA NO REGISTRO
        /// Registro: 910 = Coordenadas, 911 = Eventos
        /// Parametro: AQUI O PARAMETRO IRÁ ASER OS FILTROS SEPARADOS PELOR '|'
        /// exemplo: 910|param1|param2|param3
        /// DI=<data inicial>
        /// DF=<data final>        
        /// </summary>
        /// <param name="parEntrada">A parametro tem a esecificação para saber qual o filtro usado para cada parametro.
        /// exemplo: param1|param2|param3
        /// param1: De
        /// param2: Até
        /// param3: Empresa
        /// parPrecisao: GPS    
        public void concatenaFiltroString(string parEntrada, ref DateTime dataIni, ref DateTime dataFim, ref int precisao, ref int codEmpresa)
        {
            // Same rules as the four-argument overload, with PR added.
            DateTimeFormatInfo dateInfo = new DateTimeFormatInfo();
            dateInfo.ShortDatePattern = "dd/MM/yyyy";
            if (parEntrada.Equals(""))
                return;

            string[] filtro = parEntrada.Split('|');

            for (int i = 0; i < filtro.Length; i++)
            {
                string aux = filtro[i];

                if (aux.Equals(""))
                    continue;

                // PR reads exactly two characters after PR=, so PR=05 gives 5 and a one-digit PR=5
                // at the end of an entry throws. Because EMP is tested before PR, their order in
                // the filter does not matter.
                if (aux.Substring(0, 2).Equals("DI"))
                    dataIni = DateTime.Parse(aux.Substring(3, 10), dateInfo);
                else if (aux.Substring(0, 2).Equals("DF"))
                    dataFim = DateTime.Parse(aux.Substring(3, 10), dateInfo);
                else if (aux.Substring(0, 3).Equals("EMP"))
                    codEmpresa = Convert.ToInt32(aux.Substring(4, 1));
                else if (aux.Substring(0, 2).Equals("PR"))
                    precisao = Convert.ToInt32(aux.Substring(3, 2));
            }
        }

        /// <summary>
        /// Metodo que trata o filtro dos paramentros de de até, para ser utilizado nas querys
        /// Foi desenvolvido pensando em datainicio, datafim e empresa, caso forem passados outros valores no filtro
        /// o metodo foi formatado para receber uma ilimnitade de paramentros, bastando assim alterar o método.
        /// 
        /// PARAMETROS DE ENTRADA NO REGISTRO
        /// Registro: 910 = Coordenadas, 911 = Eventos
        /// Parametro: AQUI O PARAMETRO IRÁ ASER OS FILTROS SEPARADOS PELOR '|'
        /// exemplo: 910|param1|param2|param3
        /// DI=<data inicial>
        /// DF=<data final>        
        /// </summary>
        /// <param name="parEntrada">A parametro tem a esecificação para saber qual o filtro usado para cada parametro.
        /// exemplo: param1|param2|param3
        /// param1: De
        /// param2: Até
        /// param3: Empresa
        /// parPrecisao: GPS    
        public void concatenaFiltroString(string parEntrada, ref List<int> clientes)
        {
            // Empty input leaves the list unchanged.
            if (parEntrada.Equals(""))
                return;

            string[] filtro = parEntrada.Split('|');

            for (int i = 0; i < filtro.Length; i++)
            {
                string aux = filtro[i];

                if (aux.Equals(""))
                    continue;

                // Only entries that start with ID are used. Other non-empty entries shorter than
                // two characters throw, and an entry of exactly ID throws at Substring(3).
                if (aux.Substring(0, 2).Equals("ID"))
                {
                    // The text after ID= is split on commas and blank pieces are skipped, so
                    // ID=10,,25 adds 10 and 25.
                    string[] id = aux.Substring(3).Split(',');

                    for (int j = 0; j < id.Length; j++)
                    {
                        string valor = id[j];
                        if (valor.Equals(""))
                            continue;

                        // Ids are appended after any the list already holds, and duplicates are
                        // kept. A non-numeric piece throws FormatException.
                        clientes.Add(Convert.ToInt32(valor));
                    }
                }
            }
        }
    }
}
