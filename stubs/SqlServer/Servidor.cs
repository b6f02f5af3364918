// Stand-in for SQL Server, for this machine only. The library's SQL Server and ERP databases can't be had
// here, so this small server listens on 127.0.0.1, speaks enough of the TDS protocol for
// System.Data.SqlClient and FreeTDS, and runs each statement on SQLite (Microsoft.Data.Sqlite), one file a
// database. It is not SQL Server: it translates only the T-SQL that src/ and db/ use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Daldeno.Stubs.SqlServer
{
    public class Servidor
    {
        private TcpListener ouvinte;
        private Bancos bancos = new Bancos();

        /// <summary>
        /// Cria cada banco vazio numa pasta nova, roda o seu script (argumentos nome=script) e passa a
        /// atender na porta
        /// </summary>
        public static Servidor Inicia(int porta, IEnumerable<string> scripts)
        {
            Servidor servidor = new Servidor();
            servidor.bancos.pasta = Path.Combine(Path.GetTempPath(), "sqlserver-stand-in-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(servidor.bancos.pasta);
            List<string[]> instalar = new List<string[]>();
            foreach (string script in scripts)
            {
                string[] partes = script.Split(new char[] { '=' }, 2);
                partes[0] = partes[0].ToLowerInvariant();
                servidor.bancos.nomes.Add(partes[0]);
                instalar.Add(partes);
                using (SqliteConnection con = new SqliteConnection("Data Source=" + servidor.bancos.Arquivo(partes[0]) + ";Pooling=False"))
                {
                    con.Open();
                    using (SqliteCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA journal_mode=WAL";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            foreach (string[] partes in instalar)
            {
                SessaoSql sessao = new SessaoSql(servidor.bancos, partes[0]);
                if (partes[1] != "")
                    sessao.ExecutaScript(File.ReadAllText(partes[1]));
                sessao.Fecha();
            }

            servidor.ouvinte = new TcpListener(IPAddress.Loopback, porta);
            servidor.ouvinte.Start();
            Thread aceita = new Thread(servidor.Aceita);
            aceita.IsBackground = true;
            aceita.Start();
            return servidor;
        }

        private void Aceita()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = ouvinte.AcceptTcpClient();
                    Thread atende = new Thread(() => Atende(cliente));
                    atende.IsBackground = true;
                    atende.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Atende(TcpClient cliente)
        {
            SessaoSql sessao = null;
            int tamanhoPacote = 4096;
            try
            {
                NetworkStream rede = cliente.GetStream();
                while (true)
                {
                    int tipo;
                    byte[] dados = LeMensagem(rede, out tipo);
                    if (dados == null)
                        break;
                    Escritor w = new Escritor();
                    Leitor l = new Leitor(dados);
                    try
                    {
                        if (tipo == 0x12)
                            PreLogin(w);
                        else if (tipo == 0x10)
                        {
                            // Login reads only the packet size and the database name from LOGIN7,
                            // so any user name and password is accepted, unlike SQL Server, which
                            // rejects bad credentials.
                            int pedido = BitConverter.ToInt32(dados, 8);
                            tamanhoPacote = pedido >= 512 && pedido <= 32767 ? pedido : 4096;
                            l.pos = BitConverter.ToUInt16(dados, 68);
                            string banco = l.Texto(BitConverter.ToUInt16(dados, 70));
                            sessao = new SessaoSql(bancos, banco == "" ? bancos.nomes[0] : banco);
                            Login(w, sessao.banco, tamanhoPacote);
                        }
                        else if (tipo == 0x01)
                        {
                            l.PulaCabecalhos();
                            string sql = l.Texto((dados.Length - l.pos) / 2);
                            Responde(w, sessao.ExecutaLote(sql, new Dictionary<string, object>()), 0xFD);
                        }
                        else if (tipo == 0x03)
                            Rpc(w, l, sessao);
                        else if (tipo == 0x0E)
                            Transacao(w, l, sessao);
                        else
                            w.Done(0xFD, 0x20, 0, 0);
                    }
                    catch (Exception e)
                    {
                        w = new Escritor();
                        w.Erro(e.Message);
                        w.Done(tipo == 0x03 ? 0xFE : 0xFD, 0x02, 0, 0);
                    }
                    Envia(rede, w.saida.ToArray(), tamanhoPacote);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (sessao != null)
                    sessao.Fecha();
                cliente.Close();
            }
        }

        /// <summary>
        /// Junta os pacotes de uma mensagem até o de status 0x01 (fim); null quando o cliente fecha
        /// </summary>
        private static byte[] LeMensagem(Stream rede, out int tipo)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho = new byte[8];
            tipo = 0;
            do
            {
                if (!Le(rede, cabecalho, 8))
                    return null;
                tipo = cabecalho[0];
                byte[] parte = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
                if (!Le(rede, parte, parte.Length))
                    return null;
                mensagem.Write(parte, 0, parte.Length);
            } while ((cabecalho[1] & 0x01) == 0);
            return mensagem.ToArray();
        }

        private static bool Le(Stream rede, byte[] buffer, int n)
        {
            int lidos = 0;
            while (lidos < n)
            {
                int r = rede.Read(buffer, lidos, n - lidos);
                if (r <= 0)
                    return false;
                lidos += r;
            }
            return true;
        }

        /// <summary>
        /// Envia a resposta (tipo 0x04) em pacotes do tamanho negociado, o último com status 0x01
        /// </summary>
        private static void Envia(Stream rede, byte[] resposta, int tamanhoPacote)
        {
            int enviado = 0, numero = 1;
            do
            {
                int n = Math.Min(tamanhoPacote - 8, resposta.Length - enviado);
                bool ultimo = enviado + n == resposta.Length;
                byte[] pacote = new byte[n + 8];
                pacote[0] = 0x04;
                pacote[1] = (byte)(ultimo ? 0x01 : 0x00);
                pacote[2] = (byte)((n + 8) >> 8);
                pacote[3] = (byte)(n + 8);
                pacote[6] = (byte)numero++;
                Array.Copy(resposta, enviado, pacote, 8, n);
                rede.Write(pacote, 0, pacote.Length);
                enviado += n;
            } while (enviado < resposta.Length);
        }

        /// <summary>
        /// PRELOGIN: VERSION, ENCRYPTION = 0x02 (sem suporte, não há TLS), INSTOPT, THREADID, MARS
        /// </summary>
        private static void PreLogin(Escritor w)
        {
            byte[][] opcoes = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[4], new byte[] { 0x00 } };
            int offset = opcoes.Length * 5 + 1;
            for (int i = 0; i < opcoes.Length; i++)
            {
                w.Byte(i);
                w.Byte(offset >> 8);
                w.Byte(offset);
                w.Byte(0);
                w.Byte(opcoes[i].Length);
                offset += opcoes[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] opcao in opcoes)
                w.Bytes(opcao);
        }

        private static void Login(Escritor w, string banco, int tamanhoPacote)
        {
            w.EnvChange(1, banco, "master");
            w.EnvChange(7, Escritor.collation, new byte[0]);
            w.EnvChange(4, tamanhoPacote.ToString(), "4096");
            Escritor ack = new Escritor();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarchar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            w.Byte(0xAD);
            w.UShort((int)ack.saida.Length);
            w.Bytes(ack.saida.ToArray());
            w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// Um DONE por comando (com as linhas lidas ou alteradas), o último sem o bit de "mais"
        /// </summary>
        private static void Responde(Escritor w, List<Resultado> resultados, int token)
        {
            for (int i = 0; i < resultados.Count; i++)
            {
                Resultado r = resultados[i];
                int mais = i < resultados.Count - 1 || token == 0xFF ? 0x01 : 0x00;
                if (r.colunas != null)
                {
                    w.Linhas(r);
                    w.Done(token, mais | 0x10, 0xC1, r.linhas.Count);
                }
                else if (r.alteradas >= 0)
                    w.Done(token, mais | 0x10, 0xC5, r.alteradas);
                else
                    w.Done(token, mais, 0, 0);
            }
            if (resultados.Count == 0 && token == 0xFD)
                w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// RPC: sp_executesql (id 10: comando, declarações, valores) ou um procedimento pelo nome
        /// </summary>
        private static void Rpc(Escritor w, Leitor l, SessaoSql sessao)
        {
            l.PulaCabecalhos();
            int tamanhoNome = l.UShort();
            string nome = tamanhoNome == 0xFFFF ? (l.UShort() == 10 ? "sp_executesql" : "") : l.Texto(tamanhoNome);
            l.UShort();
            List<KeyValuePair<string, object>> valores = new List<KeyValuePair<string, object>>();
            while (l.pos < l.dados.Length)
            {
                string parametro = l.Texto(l.Byte());
                l.Byte();
                valores.Add(new KeyValuePair<string, object>(parametro, l.Valor()));
            }

            Dictionary<string, object> parametros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (nome.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                for (int i = 2; i < valores.Count; i++)
                    parametros[valores[i].Key] = valores[i].Value;
                Responde(w, sessao.ExecutaLote((string)valores[0].Value, parametros), 0xFF);
            }
            else
            {
                foreach (KeyValuePair<string, object> par in valores)
                    parametros[par.Key] = par.Value;
                Responde(w, sessao.ExecutaProcedimento(nome, parametros), 0xFF);
            }
            w.Byte(0x79);
            w.Int(0);
            w.Done(0xFE, 0, 0, 0);
        }

        /// <summary>
        /// Pedido de transação: 5 inicia, 7 confirma, 8 desfaz
        /// </summary>
        private static void Transacao(Escritor w, Leitor l, SessaoSql sessao)
        {
            l.PulaCabecalhos();
            int pedido = l.UShort();
            // Every transaction gets the same descriptor 1 in this stub, whereas SQL Server hands
            // each transaction its own descriptor.
            byte[] id = BitConverter.GetBytes(1L);
            if (pedido == 5)
            {
                sessao.Transacao("BEGIN");
                w.EnvChange(8, id, new byte[0]);
            }
            else if (pedido == 7)
            {
                sessao.Transacao("COMMIT");
                w.EnvChange(9, new byte[0], id);
            }
            else if (pedido == 8)
            {
                sessao.Transacao("ROLLBACK");
                w.EnvChange(10, new byte[0], id);
            }
            w.Done(0xFD, 0, 0, 0);
        }
    }
}
