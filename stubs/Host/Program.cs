// Stand-in for the phone's host: starts the app on the headless platform and shows it as text.
// After each step it prints the page shown with numbered elements and any pending alert, then reads a command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxvoZa.Host
{
    /// <summary>
    /// Unlike a phone, which draws the page and takes touches on it, each turn here rebuilds the
    /// numbered list from Aparelho.Elementos, and a command's number is looked up in that list, so
    /// a number only holds until the next print; a command that throws prints its message and the
    /// loop goes on, while end of input or sair leaves Main, which disposes the device.
    /// </summary>
    static class Program
    {
        const string Ajuda = "Comandos: p N texto (preencher campo/data dd/MM/yyyy) | t N (tocar) | s N i (escolher item i da lista N) | "
            + "r botão|N (responder alerta) | v (voltar) | m (menu lateral) | abrir Página (abre uma página da biblioteca) | dormir | acordar | sair | ajuda";

        static async Task Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            using var app = await Aparelho.Iniciar(() => new global::Dentista.LORVIREN.Forms.App(), 600);
            Console.WriteLine(Ajuda);
            while (!app.Fechado)
            {
                var elementos = Mostrar(app);
                Console.Write("> ");
                var linha = Console.ReadLine()?.Trim();
                if (linha == null || linha == "sair") return;
                try { Comando(app, elementos, linha); }
                catch (Exception ex) { Console.WriteLine("! " + ex.Message); }
            }
            Console.WriteLine("(aplicativo fechado)");
        }

        static List<Element> Mostrar(Aparelho app)
        {
            var elementos = app.Elementos();
            Console.Write(app.Executar(() =>
            {
                var p = app.Pagina;
                var s = new StringBuilder($"\n=== {(string.IsNullOrEmpty(p?.Title) ? p?.GetType().Name : p.Title)} ===\n");
                for (int i = 0; i < elementos.Count; i++)
                {
                    var e = elementos[i];
                    bool naLinha = e is MenuItem && !(e is ToolbarItem) || !(e is Cell) && Ancestrais(e).Any(x => x is Cell);
                    s.Append(naLinha ? "    " : "").Append($"[{i + 1}] {Descrever(e)}\n");
                }
                return s.ToString();
            }));
            var alerta = app.Alerta;
            if (alerta != null)
                Console.WriteLine($"--- Alerta: {alerta.Replace("\n", " / ")}\n    " + string.Join("  ", app.Botoes.Select((b, i) => $"({i + 1}) {b}")));
            return elementos;
        }

        static IEnumerable<Element> Ancestrais(Element e)
        {
            for (var x = e.Parent; x != null; x = x.Parent) yield return x;
        }

        static string Descrever(Element e)
        {
            var t = Aparelho.Texto(e);
            var n = string.IsNullOrEmpty(t) ? "" : " " + t;
            return e switch
            {
                Cell c => $"── linha {((ListView)c.Parent).TemplatedItems.IndexOf(c) + 1} {t}",
                Label => t,
                Button => $"[botão] {t}",
                ImageButton => $"[ícone] {t}",
                RadioButton r => $"({(r.IsChecked ? "x" : " ")}) {t}",
                Entry en => $"[campo{n}] {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}",
                InputView i => $"[campo{n}] {i.Text}",
                Picker p => $"[lista{n}] {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}   "
                    + string.Join(", ", p.Items.Select((x, k) => $"{k + 1}={x}")),
                DatePicker d => $"[data] {d.Date:dd/MM/yyyy}",
                ToolbarItem => $"[barra] {t}",
                MenuItem => $"[ação] {t}",
                _ => $"[toque] {t ?? e.GetType().Name}"
            };
        }

        static void Comando(Aparelho app, List<Element> elementos, string linha)
        {
            var a = linha.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            Element E() => a.Length > 1 && int.TryParse(a[1], out var k) && k >= 1 && k <= elementos.Count ? elementos[k - 1] : throw new ArgumentException("Número de elemento inválido.");
            switch (a.Length > 0 ? a[0] : "")
            {
                case "p": app.Preencher(E(), a.Length > 2 ? a[2] : ""); break;
                case "t": app.Tocar(E()); break;
                case "s": app.Escolher(E(), int.Parse(a[2]) - 1); break;
                case "r":
                    var botao = linha.Substring(1).Trim();
                    var botoes = app.Botoes;
                    app.Responder(int.TryParse(botao, out var n) && n >= 1 && n <= botoes.Count ? botoes[n - 1] : botao);
                    break;
                case "v": app.Voltar(); break;
                case "m": app.Menu(); break;
                // Library pages that no menu of this brand opens, pushed on the navigation shown (the menu closed).
                case "abrir":
                    var tipo = typeof(IxvoZa.Planos.Dentista.BaseApp).Assembly.GetType("IxvoZa.Planos.Dentista.Pages." + (a.Length > 1 ? a[1] : ""))
                        ?? throw new ArgumentException("Página desconhecida.");
                    app.Executar(() =>
                    {
                        if (app.App.MainPage is MasterDetailPage md) md.IsPresented = false;
                        app.Pagina.Navigation.PushAsync((Page)Activator.CreateInstance(tipo));
                    });
                    app.Esperar();
                    break;
                case "dormir": app.Dormir(); break;
                case "acordar": app.Acordar(); break;
                case "ajuda": Console.WriteLine(Ajuda); break;
                case "": app.Esperar(); break;
                default: Console.WriteLine("Comando desconhecido. " + Ajuda); break;
            }
        }
    }
}
