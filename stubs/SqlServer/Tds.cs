// Stand-in for SQL Server, for this machine only (see Servidor.cs): the TDS tokens it reads and writes.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Daldeno.Stubs.SqlServer
{
    /// <summary>
    /// Lê os valores de uma mensagem TDS do cliente (little-endian)
    /// </summary>
    public class Leitor
    {
        /// <summary>
        /// Leitor walks a client message with a moving pos, decoding little-endian integers, UTF-16
        /// text and RPC parameter values. Escritor appends response tokens to a MemoryStream, which
        /// Servidor then splits into packets. Coluna carries each result column's TDS type and
        /// converts SQLite values into the matching .NET type before Escritor encodes them.
        /// </summary>
        public byte[] dados;
        public int pos;

        public Leitor(byte[] dados)
        {
            this.dados = dados;
        }

        public byte Byte() { return dados[pos++]; }
        public int UShort() { pos += 2; return BitConverter.ToUInt16(dados, pos - 2); }
        public int Int() { pos += 4; return BitConverter.ToInt32(dados, pos - 4); }
        public long Long() { pos += 8; return BitConverter.ToInt64(dados, pos - 8); }
        public string Texto(int caracteres) { pos += caracteres * 2; return Encoding.Unicode.GetString(dados, pos - caracteres * 2, caracteres * 2); }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Array.Copy(dados, pos, b, 0, n); pos += n; return b; }

        /// <summary>
        /// Pula ALL_HEADERS: os 4 primeiros bytes são o seu tamanho
        /// </summary>
        public void PulaCabecalhos()
        {
            pos = BitConverter.ToInt32(dados, 0);
        }

        /// <summary>
        /// Um valor de parâmetro de RPC: TYPE_INFO e o valor
        /// </summary>
        public object Valor()
        {
            byte tipo = Byte();
            int n;
            switch (tipo)
            {
                case Coluna.INTN:
                    Byte();
                    n = Byte();
                    if (n == 0) return null;
                    return Int();
                case Coluna.BITN:
                    Byte();
                    n = Byte();
                    return n == 0 ? null : (object)(Byte() != 0);
                case Coluna.DECIMALN:
                case 0x6C: // NUMERICN
                    Byte();
                    Byte();
                    byte escala = Byte();
                    n = Byte();
                    if (n == 0) return null;
                    bool positivo = Byte() == 1;
                    byte[] b = new byte[16];
                    Array.Copy(dados, pos, b, 0, n - 1);
                    pos += n - 1;
                    return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), !positivo, escala);
                case Coluna.DATETIMN:
                    Byte();
                    n = Byte();
                    if (n == 0) return null;
                    int dias = Int();
                    long tiques = (uint)Int();
                    return new DateTime(1900, 1, 1).AddDays(dias).AddTicks(tiques * TimeSpan.TicksPerSecond / 300);
                case Coluna.NVARCHAR:
                    int maximo = UShort();
                    Bytes(5);
                    byte[] texto;
                    if (maximo == 0xFFFF)
                    {
                        if (Long() == -1) return null;
                        MemoryStream partes = new MemoryStream();
                        for (int parte = Int(); parte != 0; parte = Int())
                            partes.Write(Bytes(parte), 0, parte);
                        texto = partes.ToArray();
                    }
                    else
                    {
                        n = UShort();
                        if (n == 0xFFFF) return null;
                        texto = Bytes(n);
                    }
                    return Encoding.Unicode.GetString(texto);
                case 0x63: // NTEXT
                    Int();
                    Bytes(5);
                    n = Int();
                    return n == -1 ? null : Encoding.Unicode.GetString(Bytes(n));
                default:
                    // Parameter types not handled above raise NotSupportedException, which
                    // Servidor sends back as an error, whereas SQL Server accepts many more
                    // parameter types.
                    throw new NotSupportedException("tipo de parâmetro TDS 0x" + tipo.ToString("X2") + " não suportado");
            }
        }
    }

    /// <summary>
    /// Escreve os tokens de uma resposta TDS
    /// </summary>
    public class Escritor
    {
        public static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public MemoryStream saida = new MemoryStream();

        public void Byte(int b) { saida.WriteByte((byte)b); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] b) { saida.Write(b, 0, b.Length); }
        public void BVarchar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>
        /// DONE (0xFD), DONEPROC (0xFE) ou DONEINPROC (0xFF)
        /// </summary>
        public void Done(int token, int status, int comando, long linhas)
        {
            Byte(token);
            UShort(status);
            UShort(comando);
            Long(linhas);
        }

        /// <summary>
        /// ENVCHANGE com valores B_VARCHAR (texto) ou B_VARBYTE (bytes)
        /// </summary>
        public void EnvChange(int tipo, object novo, object antigo)
        {
            Escritor corpo = new Escritor();
            corpo.Byte(tipo);
            foreach (object valor in new object[] { novo, antigo })
            {
                if (valor is string)
                    corpo.BVarchar((string)valor);
                else
                {
                    corpo.Byte(((byte[])valor).Length);
                    corpo.Bytes((byte[])valor);
                }
            }
            Byte(0xE3);
            UShort((int)corpo.saida.Length);
            Bytes(corpo.saida.ToArray());
        }

        public void Erro(string mensagem)
        {
            Escritor corpo = new Escritor();
            // Every error goes out as number 50000, state 1 and class 16 whatever failed, whereas
            // SQL Server sends the number and severity of the actual error.
            corpo.Int(50000);
            corpo.Byte(1);
            corpo.Byte(16);
            corpo.UsVarchar(mensagem.Length > 4000 ? mensagem.Substring(0, 4000) : mensagem);
            corpo.BVarchar("stand-in");
            corpo.BVarchar("");
            corpo.Int(1);
            Byte(0xAA);
            UShort((int)corpo.saida.Length);
            Bytes(corpo.saida.ToArray());
        }

        /// <summary>
        /// COLMETADATA e as linhas (ROW) de um resultado
        /// </summary>
        public void Linhas(Resultado r)
        {
            Byte(0x81);
            UShort(r.colunas.Count);
            foreach (Coluna c in r.colunas)
            {
                Int(0);
                UShort(0x0001);
                Byte(c.tipo);
                switch (c.tipo)
                {
                    case Coluna.INTN: Byte(c.tamanho); break;
                    case Coluna.BITN: Byte(1); break;
                    case Coluna.FLTN: Byte(8); break;
                    case Coluna.DATETIMN: Byte(8); break;
                    // The precision is always reported as 38 here, where SQL Server reports the
                    // column's declared precision.
                    case Coluna.DECIMALN: Byte(17); Byte(38); Byte(c.escala); break;
                    default: UShort(c.tamanho); Bytes(collation); break;
                }
                BVarchar(c.nome);
            }

            foreach (object[] linha in r.linhas)
            {
                Byte(0xD1);
                for (int i = 0; i < r.colunas.Count; i++)
                    Valor(r.colunas[i], r.colunas[i].Converte(linha[i]));
            }
        }

        private void Valor(Coluna c, object v)
        {
            if (c.tipo == Coluna.NVARCHAR)
            {
                byte[] texto = v == null ? null : Encoding.Unicode.GetBytes((string)v);
                if (c.tamanho != 0xFFFF)
                {
                    UShort(texto == null ? 0xFFFF : texto.Length);
                    if (texto != null)
                        Bytes(texto);
                }
                else if (texto == null)
                    Long(-1);
                else
                {
                    // PLP: tamanho total, um pedaço e o terminador
                    Long(texto.Length);
                    if (texto.Length > 0)
                        Int(texto.Length);
                    Bytes(texto);
                    Int(0);
                }
                return;
            }
            if (v == null)
            {
                Byte(0);
                return;
            }
            switch (c.tipo)
            {
                case Coluna.INTN:
                    Byte(c.tamanho);
                    if (c.tamanho == 4) Int((int)(long)v); else Long((long)v);
                    break;
                case Coluna.BITN:
                    Byte(1);
                    Byte((bool)v ? 1 : 0);
                    break;
                case Coluna.FLTN:
                    Byte(8);
                    Bytes(BitConverter.GetBytes((double)v));
                    break;
                case Coluna.DATETIMN:
                    DateTime d = (DateTime)v;
                    Byte(8);
                    Int((d.Date - new DateTime(1900, 1, 1)).Days);
                    Int((int)Math.Min(Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond), 25919999));
                    break;
                case Coluna.DECIMALN:
                    decimal m = Math.Round((decimal)v, c.escala);
                    decimal inteiro = Math.Abs(m);
                    for (int i = 0; i < c.escala; i++)
                        inteiro *= 10;
                    int[] partes = decimal.GetBits(decimal.Truncate(inteiro));
                    Byte(17);
                    Byte(m < 0 ? 0 : 1);
                    Int(partes[0]);
                    Int(partes[1]);
                    Int(partes[2]);
                    Int(0);
                    break;
            }
        }
    }

    /// <summary>
    /// Uma coluna de resultado, com o tipo TDS que o valor vai no fio
    /// </summary>
    public class Coluna
    {
        public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DECIMALN = 0x6A, DATETIMN = 0x6F, NVARCHAR = 0xE7;

        public string nome;
        public byte tipo = NVARCHAR;
        public int tamanho = 8000;
        public byte escala;

        /// <summary>
        /// O valor do SQLite (long, double, string ou DBNull) no tipo da coluna
        /// </summary>
        public object Converte(object v)
        {
            if (v == null || v == DBNull.Value)
                return null;
            switch (tipo)
            {
                case INTN:
                    return v is string ? 0L : Convert.ToInt64(v);
                case BITN:
                    return Convert.ToInt64(v) != 0;
                case FLTN:
                    return v is string ? 0.0 : Convert.ToDouble(v);
                case DECIMALN:
                    return v is string ? 0m : Convert.ToDecimal(v);
                case DATETIMN:
                    return Data(Convert.ToString(v, CultureInfo.InvariantCulture));
                default:
                    return v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Texto de data como o SQL Server o converte: '' é 1900-01-01; null quando não é data
        /// </summary>
        public static object Data(string s)
        {
            DateTime d;
            if (s == "")
                return new DateTime(1900, 1, 1);
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            // Text that is not a date gives null in this stub, whereas SQL Server raises a
            // conversion error.
            return null;
        }
    }
}
