using System;
using System.Globalization;

namespace Daldeno.Util
{
    /// <summary>
    /// Conversões de valores para os registros do tablet (SFL) e para o texto dos comandos SQL
    /// </summary>
    public static class Converte
    {
        /// <summary>
        /// Texto entre aspas simples, sem aspas simples dentro; DBNull retorna ''
        /// </summary>
        public static string getStringSfl(object valor)
        {
            return "'" + Convert.ToString(valor).Replace("'", "") + "'";
        }

        /// <summary>
        /// Decimal com ponto como separador (162.50); DBNull retorna 0
        /// </summary>
        public static string getDecimalComPonto(object valor)
        {
            if (valor == null || valor == DBNull.Value)
                return "0";
            return Convert.ToDecimal(valor).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Data no formato yyyyMMdd
        /// </summary>
        public static string getDateTimeSfl(object valor)
        {
            if (valor == null || valor == DBNull.Value)
                return "";
            return Convert.ToDateTime(valor).ToString("yyyyMMdd");
        }

        /// <summary>
        /// Data no formato dd/MM/yyyy
        /// </summary>
        public static string getDateTimeSflFormatoNormal(object valor)
        {
            if (valor == null || valor == DBNull.Value)
                return "";
            return Convert.ToDateTime(valor).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lê a data enviada pelo tablet (dd/MM/yyyy)
        /// </summary>
        public static DateTime getDateTimeSfl2(string valor)
        {
            return DateTime.ParseExact(valor.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Data para o SQL Server (yyyyMMdd), lida do mesmo modo em qualquer idioma
        /// </summary>
        public static string getDataSql(DateTime data)
        {
            return data.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Data para o ERP (MM/dd/yyyy)
        /// </summary>
        public static string getDataProgress(DateTime data)
        {
            return data.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }
    }
}
