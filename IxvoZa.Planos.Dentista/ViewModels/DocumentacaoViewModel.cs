/*
 * Backs the documentation menu. Its two commands push either the procedures documentation page or
 * the GTO documentation page onto the current page's navigation stack. Each handler shows the
 * processing indicator, awaits the push, turns any exception into an alert and hides the indicator
 * in finally.
 */
using IxvoZa.Core.Models;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Planos.Dentista.Pages;
using Xamarin.Forms;
using System;
using System.Windows.Input;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Xamarin.Essentials;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    public class DocumentacaoViewModel : PageViewModel
    {
        public ICommand AbrirProcedimentos { get; set; }
        public ICommand AbrirGTOs { get; set; }

        /// <summary>
        /// Both constructors call this, so the commands exist whichever constructor built the view
        /// model.
        /// </summary>
        private void inicializador()
        {
            AbrirProcedimentos = new Command(OnAbrirProcedimentos);
            AbrirGTOs = new Command(OnAbrirGTOs);
        }

        public DocumentacaoViewModel() : base()
        {
            inicializador();
        }

        public DocumentacaoViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }

        /// <summary>
        /// The handler is async void, so the catch is the only place where a failed navigation is
        /// reported.
        /// </summary>
        public async void OnAbrirProcedimentos()
        {
            try
            {
                ExibirCaixaProcessamento();
                await pagina.Navigation.PushAsync(new PagDocumentacaoProcedimentos());
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }

        /// <summary>
        /// This opens the page bound to DocumentacaoGTOsViewModel.
        /// </summary>
        public async void OnAbrirGTOs()
        {
            try
            {
                ExibirCaixaProcessamento();
                await pagina.Navigation.PushAsync(new PagDocumentacaoGTOs());
            }
            catch (Exception ex)
            {
                await pagina.DisplayAlert("Erro", ex.Message, "OK");
            }
            finally
            {
                OcultarCaixaProcessamento();
            }
        }
    }
}
