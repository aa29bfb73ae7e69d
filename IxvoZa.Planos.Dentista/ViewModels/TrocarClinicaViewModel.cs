using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IxvoZa.Planos.Dentista.Apis;
using IxvoZa.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvoZa.Planos.Dentista.ViewModels
{
    /// <summary>
    /// Lets a dentist linked to several clinics choose which branch the session uses.
    /// </summary>
    public class TrocarClinicaViewModel : PageViewModel
    {
        public TrocarClinicaViewModel() {
            inicializador();
        }

        public ICommand TrocarClinica { get; set; }

        private void inicializador()
        {
            TrocarClinica = new Command(OnTrocarClinica);
        }

        public async void OnTrocarClinica()
        {
            try
            {
                this.ExibirCaixaProcessamento();

                ApiFilial apiFilial = new ApiFilial();

                //Alteração para retornar as filials do dentista, caso tenha mais que uma ativará o enable do botão para troca de clinica e abrirá um actionsheet com as clinicas
                List<Filial> filiais = await apiFilial.filialsUsuarioLogado();
                Filial filial = new Filial();
                bool biometriaFacialFilial = false;

                // The sheet only appears with more than one branch. With exactly one it is used
                // directly; with none the user is told no clinic was found.
                if (filiais.Count > 1)
                {
                    string[] options = filiais.Select(f => $"{f.id} - {f.nome}").ToArray();
                    string nomeFilial = "";
                    nomeFilial = await pagina.DisplayActionSheet("Por favor, Informe a clínica", "Cancelar", null, options);
                    if (nomeFilial == null || nomeFilial.Equals("Cancelar")) return;

                    // Each option is "id - name", so branches sharing a name stay apart.
                    filial = filiais.Single(f => $"{f.id} - {f.nome}".Equals(nomeFilial));
                }
                else
                {
                    filial = filiais.FirstOrDefault() ?? throw new Exception("Nenhuma Clínica encontrada.");
                }

                biometriaFacialFilial = await apiFilial.biometriaFacial(filial.id);

                // A new Usuario replaces the logged-in one, copying the listed fields. Any field
                // not copied here is reset to its default, so new Usuario fields must be added to
                // this list.
                BaseApp.usuarioLogado = new Usuario()
                {
                    nome = BaseApp.usuarioLogado.nome,
                    tokenAutenticacao = BaseApp.usuarioLogado.tokenAutenticacao,
                    tokenSessao = BaseApp.usuarioLogado.tokenSessao,
                    agenda = BaseApp.usuarioLogado.agenda,
                    carteira = BaseApp.usuarioLogado.carteira,
                    email = BaseApp.usuarioLogado.email,
                    planos = BaseApp.usuarioLogado.planos,
                    site = BaseApp.usuarioLogado.site,
                    telefone = BaseApp.usuarioLogado.telefone,
                    codigoDependente = BaseApp.usuarioLogado.codigoDependente,
                    codigoGrauParentesco = BaseApp.usuarioLogado.codigoGrauParentesco,
                    codigoUsuario = BaseApp.usuarioLogado.codigoUsuario,
                    cpf = BaseApp.usuarioLogado.cpf,
                    idPlano = BaseApp.usuarioLogado.idPlano,
                    dataAtualizacao = BaseApp.usuarioLogado.dataAtualizacao,
                    listaPlanos = BaseApp.usuarioLogado.listaPlanos,
                    usuario = BaseApp.usuarioLogado.usuario,
                    codigoFilial = filial.id,
                    trocaFilial = filiais.Count > 1,
                    biometriaFacialFilial = biometriaFacialFilial,
                    isClinica = BaseApp.usuarioLogado.isClinica,
                    cdCargo = BaseApp.usuarioLogado.cdCargo
                };
                BaseApp.filialAtual = filial;
                await pagina.DisplayAlert("Sucesso", "Clínica alterada com sucesso", "OK");
            }
            catch (Exception e)
            {
                if (MainThread.IsMainThread)
                    await pagina.DisplayAlert("Erro", e.Message, "OK");
                else // if you want to use something UI related like DisplayAlert, you must wrap it in BeginInvokeOnMainThread
                    MainThread.BeginInvokeOnMainThread(async () => { await pagina.DisplayAlert("Erro", e.Message, "OK"); });
            }
            finally
            {
                this.OcultarCaixaProcessamento();
            }
        }

    }
}
