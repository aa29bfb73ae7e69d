// Stand-in for the phone's host: the device that runs an Application on the headless platform and
// lets the text screen and the tests see the page shown and touch it (fill, tap, choose, answer
// alerts, go back, sleep and resume), waiting each time until the UI loop and the HTTP calls are idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxvoZa.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IxvoZa.Host
{
    public class Aparelho : IDisposable
    {
        // HTTP calls open: requests waiting for their headers and connections still reading a reply's body.
        static int http;
        // When the last reply ended, and whether the UI thread was then blocked waiting for it (postV2, start-up): its continuation posts nothing.
        static long fimHttp;
        static bool bloqueado;
        static LacoUI atual;
        static readonly MeterListener ouvinte = new MeterListener
        {
            InstrumentPublished = (i, o) => { if (i.Meter.Name == "System.Net.Http" && (i.Name == "http.client.active_requests" || i.Name == "http.client.open_connections")) o.EnableMeasurementEvents(i); }
        };

        static Aparelho()
        {
            ouvinte.SetMeasurementEventCallback<long>((i, v, t, s) =>
            {
                if (i.Name == "http.client.open_connections" && !t.ToArray().Contains(new KeyValuePair<string, object>("http.connection.state", "active"))) return;
                Interlocked.Add(ref http, (int)v);
                if (v < 0) { bloqueado = atual?.Bloqueado == true; Volatile.Write(ref fimHttp, Stopwatch.GetTimestamp()); }
            });
            ouvinte.Start();
        }

        readonly LacoUI laco = new LacoUI();
        readonly List<object> pendentes = new List<object>();
        List<Page> mostradas = new List<Page>();
        readonly int limite;

        public Application App { get; private set; }
        public bool Fechado { get; private set; }
        public List<Exception> Erros => laco.erros;

        Aparelho(int limite)
        {
            this.limite = limite;
            Device.PlatformServices = new Plataforma(laco);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new RecursosSistema());
            DependencyService.RegisterSingleton<IDispositivo>(new Dispositivo(() => Fechado = true));
            DependencyService.RegisterSingleton<IAplicacao>(new Aplicacao());
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (p, a) => { lock (pendentes) pendentes.Add(a); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (p, a) => { lock (pendentes) pendentes.Add(a); });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt", (p, a) => { lock (pendentes) pendentes.Add(a); });
            laco.aposPasso = Atualizar;
            atual = laco;
            // A phone has its documents folder; here it may be missing, and GetFolderPath(MyDocuments) then gives "" (files would land in the working folder).
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        }

        // Creates the app on the UI thread and starts it, as the phone's activity does; limite: seconds to wait for idle.
        public static Task<Aparelho> Iniciar(Func<Application> criar, int limite = 60) => Task.Run(() =>
        {
            var a = new Aparelho(limite);
            a.Executar(() => { a.App = criar(); a.App.SendStart(); });
            a.Esperar();
            return a;
        });

        public void Executar(Action acao) => laco.Executar(() => { acao(); return 0; });
        public T Executar<T>(Func<T> funcao) => laco.Executar(funcao);

        // Runs on the UI thread, then waits for idle: what each touch does.
        void Agir(Action acao)
        {
            Executar(acao);
            Esperar();
        }

        // Waits until the UI loop has had nothing to run and no HTTP call was open for 100 ms.
        public void Esperar()
        {
            var total = Stopwatch.StartNew();
            var quieto = Stopwatch.StartNew();
            while (quieto.ElapsedMilliseconds < 100)
            {
                // A reply counts until its continuation comes back to the UI loop (a post from another thread), at most 1 s:
                // on a busy machine that can take over 100 ms.
                long fim = Volatile.Read(ref fimHttp);
                bool resposta = !bloqueado && fim > Volatile.Read(ref laco.ultimoPostExterno) && Stopwatch.GetElapsedTime(fim).TotalSeconds < 1;
                if (!laco.Ocioso || Volatile.Read(ref http) > 0 || resposta) quieto.Restart();
                if (total.Elapsed.TotalSeconds > limite) throw new TimeoutException($"O aplicativo não ficou ocioso em {limite} s.");
                Thread.Sleep(5);
            }
        }

        // The page shown: the top modal or the main page, inside navigation pages; the menu when it is open.
        public Page Pagina => Executar(Topo);

        Page Topo()
        {
            var modais = App?.MainPage?.Navigation.ModalStack;
            return modais == null ? null : Interna(modais.Count > 0 ? modais[modais.Count - 1] : App.MainPage);
        }

        static Page Interna(Page p) => p switch
        {
            NavigationPage n => Interna(n.CurrentPage),
            MasterDetailPage m => Interna(m.IsPresented ? m.Master : m.Detail),
            _ => p
        };

        // Pages on screen: popups (the Rg stand-in's modals) leave the page below them shown.
        List<Page> Mostradas()
        {
            var l = new List<Page>();
            var modais = App?.MainPage?.Navigation.ModalStack;
            if (modais == null) return l;
            int i = modais.Count - 1;
            while (i >= 0 && modais[i] is Rg.Plugins.Popup.Pages.PopupPage) i--;
            Cadeia(i >= 0 ? modais[i] : App.MainPage, l);
            for (i++; i < modais.Count; i++) Cadeia(modais[i], l);
            return l;
        }

        static void Cadeia(Page p, List<Page> l)
        {
            if (p == null) return;
            l.Add(p);
            if (p is NavigationPage n) Cadeia(n.CurrentPage, l);
            if (p is MasterDetailPage m) { Cadeia(m.Master, l); Cadeia(m.Detail, l); }
        }

        // Run after each step of the UI loop: what a renderer does as pages come and go.
        void Atualizar()
        {
            for (int n = 0; n < 10; n++)
            {
                var agora = Mostradas();
                var sairam = mostradas.Except(agora).ToList();
                var entraram = agora.Except(mostradas).ToList();
                if (sairam.Count + entraram.Count == 0) return;
                mostradas = agora;
                foreach (var p in sairam) p.SendDisappearing();
                foreach (var p in entraram) { p.IsPlatformEnabled = true; p.SendAppearing(); }
            }
        }

        // The visible elements of the page shown, in order: toolbar items, then labels, fields, buttons,
        // pickers, tappable views, list rows (each followed by its views and context actions).
        public List<Element> Elementos() => Executar(() =>
        {
            var l = new List<Element>();
            var p = Topo();
            if (p != null) { l.AddRange(p.ToolbarItems); Percorrer(p, l); }
            return l;
        });

        static void Percorrer(Element e, List<Element> l)
        {
            if (e is VisualElement v && !v.IsVisible) return;
            if (e is Label || e is Button || e is ImageButton || e is InputView || e is Picker || e is DatePicker || e is RadioButton)
            {
                l.Add(e);
                return;
            }
            if (e is View w && Toque(w) != null) l.Add(e);
            if (e is ListView lv)
            {
                for (int i = 0; i < lv.TemplatedItems.Count; i++)
                {
                    var c = lv.TemplatedItems[i];
                    l.Add(c);
                    if (c is ViewCell vc) Percorrer(vc.View, l);
                    l.AddRange(c.ContextActions);
                }
                return;
            }
            foreach (var f in e.LogicalChildren) Percorrer(f, l);
        }

        static TapGestureRecognizer Toque(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        // The text an element is found by: its text, placeholder, title or image file.
        public static string Texto(Element e) => e switch
        {
            Label l => l.Text ?? l.FormattedText?.ToString(),
            Button b => b.Text,
            RadioButton r => r.Content?.ToString(),
            InputView i => i.Placeholder,
            Picker p => p.Title,
            MenuItem m => m.Text,
            ImageButton ib => (ib.Source as FileImageSource)?.File,
            Image im => (im.Source as FileImageSource)?.File,
            _ => e.StyleId
        };

        Element Achar(string texto, Func<Element, bool> tipo)
        {
            var l = Elementos().Where(tipo).ToList();
            return Executar(() => l.FirstOrDefault(e => string.Equals(Texto(e)?.Trim(), texto, StringComparison.OrdinalIgnoreCase)))
                ?? throw new ArgumentException($"\"{texto}\" não está na página. Há: " + string.Join(" | ", Executar(() => l.Select(Texto))));
        }

        public void Preencher(string campo, string texto) => Preencher(Achar(campo, e => e is InputView || e is DatePicker), texto);

        // Entry/Editor text, or a DatePicker's date as dd/MM/yyyy.
        public void Preencher(Element e, string texto)
        {
            Agir(() =>
            {
                Habilitado(e);
                if (e is InputView i) i.Text = texto;
                else if (e is DatePicker d) d.Date = DateTime.ParseExact(texto, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                else throw new InvalidOperationException($"\"{Texto(e)}\" não é um campo.");
            });
        }

        public void Tocar(string texto) => Tocar(Achar(texto, e => true));

        public void Tocar(Element e)
        {
            Agir(() =>
            {
                Habilitado(e);
                switch (e)
                {
                    case Button b: b.SendClicked(); return;
                    case ImageButton ib: ib.SendClicked(); return;
                    case RadioButton r: r.IsChecked = true; return;
                    case MenuItem m: ((IMenuItemController)m).Activate(); return;
                }
                // A view with a tap gesture, else the one around it, else the list row it is in.
                for (var x = e; x != null && !(x is Page); x = x.Parent)
                {
                    if (x is View v && Toque(v) is TapGestureRecognizer t) { t.SendTapped(v); return; }
                    if (x is Cell c) { var lv = (ListView)c.Parent; lv.NotifyRowTapped(lv.TemplatedItems.IndexOf(c), c); return; }
                }
                throw new InvalidOperationException($"Nada a tocar em \"{Texto(e)}\".");
            });
        }

        static void Habilitado(Element e)
        {
            if (e is VisualElement v && !v.IsEnabled || e is MenuItem m && !m.IsEnabled)
                throw new InvalidOperationException($"\"{Texto(e)}\" está desabilitado.");
        }

        public void Escolher(string lista, string item)
        {
            var p = (Picker)Achar(lista, e => e is Picker);
            int i = Executar(() => p.Items.IndexOf(item));
            if (i < 0) throw new ArgumentException($"\"{item}\" não está na lista \"{lista}\".");
            Escolher(p, i);
        }

        public void Escolher(Element lista, int indice)
        {
            Agir(() =>
            {
                Habilitado(lista);
                var p = lista as Picker ?? throw new InvalidOperationException($"\"{Texto(lista)}\" não é uma lista.");
                if (indice < 0 || indice >= p.Items.Count) throw new ArgumentOutOfRangeException(nameof(indice));
                p.SelectedIndex = indice;
            });
        }

        object Primeiro()
        {
            lock (pendentes) return pendentes.FirstOrDefault();
        }

        // The pending alert, action sheet or prompt: its title and message, null when none.
        public string Alerta => Primeiro() switch
        {
            AlertArguments a => string.Join("\n", new[] { a.Title, a.Message }.Where(x => !string.IsNullOrEmpty(x))),
            ActionSheetArguments s => s.Title ?? "",
            PromptArguments p => string.Join("\n", new[] { p.Title, p.Message }.Where(x => !string.IsNullOrEmpty(x))),
            _ => null
        };

        public List<string> Botoes => (Primeiro() switch
        {
            AlertArguments a => (IEnumerable<string>)new[] { a.Accept, a.Cancel },
            ActionSheetArguments s => new[] { s.Destruction }.Concat(s.Buttons).Append(s.Cancel),
            PromptArguments p => new[] { p.Accept, p.Cancel },
            _ => new string[0]
        }).Where(b => b != null).ToList();

        // Answers the pending alert or sheet with one of its buttons; a prompt gets the text typed (its Cancel cancels).
        public void Responder(string botao)
        {
            var p = Primeiro() ?? throw new InvalidOperationException("Nenhum alerta pendente.");
            var b = Botoes.FirstOrDefault(x => string.Equals(x, botao, StringComparison.OrdinalIgnoreCase));
            if (b == null && !(p is PromptArguments)) throw new ArgumentException($"\"{botao}\" não é um botão. Há: " + string.Join(" | ", Botoes));
            lock (pendentes) pendentes.Remove(p);
            Agir(() =>
            {
                if (p is AlertArguments a) a.SetResult(b == a.Accept);
                else if (p is ActionSheetArguments s) s.SetResult(b);
                else if (p is PromptArguments q) q.SetResult(b == q.Cancel ? null : botao);
            });
        }

        // The back button: dismisses the pending alert; else the back arrow: closes the top modal, the open menu, or pops the navigation page shown.
        public void Voltar()
        {
            var p = Primeiro();
            lock (pendentes) pendentes.Remove(p);
            Agir(() =>
            {
                if (p is AlertArguments a) { a.SetResult(false); return; }
                if (p is ActionSheetArguments s) { s.SetResult(null); return; }
                if (p is PromptArguments q) { q.SetResult(null); return; }
                var nav = App.MainPage.Navigation;
                if (nav.ModalStack.Count > 0)
                {
                    if (!nav.ModalStack[nav.ModalStack.Count - 1].SendBackButtonPressed()) nav.PopModalAsync();
                }
                else if (App.MainPage is MasterDetailPage m && m.IsPresented) m.IsPresented = false;
                else if (Topo()?.Parent is NavigationPage n && n.StackDepth > 1) n.PopAsync();
            });
        }

        // Opens or closes the side menu of a MasterDetailPage.
        public void Menu() => Agir(() => { if (App.MainPage is MasterDetailPage m) m.IsPresented = !m.IsPresented; });

        public void Dormir() => Agir(App.SendSleep);

        public void Acordar() => Agir(App.SendResume);

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt");
            laco.Parar();
            if (Application.Current == App) Application.Current = null;
        }
    }
}
