using System;

namespace Daldeno.Util
{
    /// <summary>
    /// Falha do banco de dados, com a mensagem do servidor
    /// </summary>
    public class ConexaoException : Exception
    {
        public ConexaoException(string mensagem, Exception interna)
            : base(mensagem, interna)
        {
        }
    }
}
