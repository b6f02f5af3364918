// The README's example: the library used as its callers use it, against the SQL Server stand-in.
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Daldeno.Business;

public static class Program
{
    public static void Main()
    {
        // The host runs in pt-BR, as the library expects
        Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");

        // Access control: a user, a permission and the link between them
        AccMethods acc = new AccMethods("daldeno");
        string usuario = "exemplo" + DateTime.Now.Ticks;
        acc.insereUsuario(usuario, "Usuário de exemplo");
        acc.inserePermissao("Relatórios", "ver relatórios");
        DataTable permissoes = acc.selectPermissao();
        int codPermissao = Convert.ToInt32(permissoes.Rows[permissoes.Rows.Count - 1]["codPermissao"]);
        acc.insereUsuarioPermissao(usuario, codPermissao);
        foreach (DataRow dr in acc.selectUsuario(usuario).Rows)
            Console.WriteLine("usuário: " + dr["codUsuario"] + " - " + dr["nomeUsuario"] + " - ativo: " + dr["status"]);
        foreach (DataRow dr in acc.selectUsuarioPermissaoVinculado(usuario).Rows)
            Console.WriteLine("permissão: " + dr["codPermissao"] + " - " + dr["nomePermissao"]);

        // Tablet sync: a negative visit sent by the tablet is stored and acknowledged
        SflFrameMobile mobile = new SflFrameMobile(1, 1, "daldeno");
        string visita = "20" + DateTime.Today.ToString("dd/MM/yyyy") + "10:15" + "00123" + "004" + "Cliente fechado".PadRight(150) + "1"
            + ("EX" + DateTime.Now.Ticks).PadRight(22) + "-23.5505".PadRight(30) + "-46.6333".PadRight(30);
        Console.Write("resposta do upload: " + mobile.setVisitaNegativa(visita, 1));
    }
}
