/*
 * Plain field holders for the records the tablet sends: the caller fills them, and SflInput reads
 * them field by field, mapping each field to a column of the same or a close name in its INSERT.
 */
using System;

namespace Daldeno.Business
{
    /// <summary>
    /// Visita negativa enviada pelo tablet
    /// </summary>
    public class sflVisitaNegativa
    {
        public DateTime data;
        public string hora;
        public int codEmitente;
        /// <summary>
        /// Stored in column codMotivoNaoVenda.
        /// </summary>
        public int codMotivo;
        public string obsAdicional;
        public int codEmpresa;
        /// <summary>
        /// Stored in column id of sfl_edi_visita_negativa.
        /// </summary>
        public string idVisita;
        public decimal latitude;
        public decimal longitude;
    }

    /// <summary>
    /// Cabeçalho do pedido enviado pelo tablet
    /// </summary>
    public class sflPedido
    {
        public string idPedido;
        public DateTime dataPedido;
        public string horaPedido;
        public string codEstabel;
        public int codEmitente;
        public int codFormaPagto;
        public int codCondPagto;
        public decimal percDescFin;
        public string localEntrega;
        public DateTime dataEntrega;
        public string horaEntregaInicio;
        public string horaEntregaFinal;
        public decimal valTotMercadoria;
        public decimal valDesconto;
        public decimal valTotPedido;
        public string obsPedido;
        public string obsNfe;
        public string nrPedidoCliente;
        public int codEmpresa;
        public decimal latitude;
        public decimal longitude;
    }

    /// <summary>
    /// Item do pedido enviado pelo tablet
    /// </summary>
    public class sflItemPedido
    {
        /// <summary>
        /// Links the item to its order header; SflInput stores it without checking it against
        /// sflPedido.idPedido.
        /// </summary>
        public string idPedido;
        public int sequencia;
        public string itCodigo;
        public int qtdCaixa;
        public decimal qtdKg;
        public decimal precoUnitario;
        public decimal total;
        public string codTabPre;
        public string tipoPreco;
        public DateTime dataValidade;
        public string unFatur;
    }

    /// <summary>
    /// Resposta da validação de um item do pedido (registro 900)
    /// </summary>
    public class sflResponse
    {
        public string idPedido;
        public int sequencia;
        public string itCodigo;
        public string mensagem;
        public string tipo;
        public decimal disp;
        public decimal qtdItem;
    }

    /// <summary>
    /// Coordenada GPS enviada pelo tablet
    /// </summary>
    public class sflCoordenada
    {
        public decimal longitude;
        public decimal latitude;
        public decimal precisao;
        public string provider;
        public DateTime data;
        /// <summary>
        /// Not read by SflInput.insertCoordenada, which stores its own codRep argument instead.
        /// </summary>
        public int codRep;
    }

    /// <summary>
    /// Evento enviado pelo tablet
    /// </summary>
    public class sflEvento
    {
        public string origem;
        public string valor;
        public DateTime data;
        /// <summary>
        /// Not read by SflInput.insertEvento, which stores its own codRep argument instead.
        /// </summary>
        public int codRep;
    }
}
