/*
 * Backs the initial page: CarregaImagens asks APICarrossel for the banner images and exposes them
 * through notifying properties for data binding. IsCarrossel tells the page whether there is
 * anything to show, and Views holds the images. The call runs on the caller's thread, which waits
 * until the list comes back.
 */
using IxvoZa.Core;
using IxvoZa.Core.Http;
using IxvoZa.Core.Models;
using Models = IxvoZa.Core.Models;
using IxvoZa.Dentista.Apis;
using IxvoZa.Planos.Dentista;
using IxvoZa.Planos.Dentista.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace IxvoZa.Dentista.ViewModels
{
    public class InicialViewModel : PageViewModel
    {
        #region Atributos

        private ObservableCollection<Models.ImagemCarrossel> _views;

        private Models.ImagemCarrossel selectedItem;
        #endregion

        #region Propriedades

        public ObservableCollection<Models.ImagemCarrossel> Views
        {
            get
            {
                return _views;
            }
            set
            {
                _views = value;
                OnPropertyChanged(nameof(Views));
            }
        }


        /// <summary>
        /// Public backing field for IsCarrossel; assigning it directly skips the change
        /// notification.
        /// </summary>
        public bool isCarrossel { get; set; }

        public bool IsCarrossel
        {
            get
            {
                return isCarrossel;
            }

            set
            {
                isCarrossel = value;
                OnPropertyChanged(nameof(IsCarrossel));
            }
        }

        /// <summary>
        /// Public backing field for IsMenu; writing it directly raises no notification either.
        /// </summary>
        public bool isMenu { get; set; }
        public bool IsMenu
        {
            get
            {
                return isMenu;
            }

            set
            {
                isMenu = value;
                OnPropertyChanged(nameof(IsMenu));
            }
        }

        /// <summary>
        /// Holds the carousel image the page marks as selected and notifies bound views when it
        /// changes.
        /// </summary>
        public Models.ImagemCarrossel SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value; OnPropertyChanged(nameof(SelectedItem));
            }
        }
        #endregion

        #region Construtores
        private void inicializador()
        {
        }
        public InicialViewModel() : base()
        {
            inicializador();
        }

        public InicialViewModel(ContentPage pagina) : base(pagina)
        {
            inicializador();
        }

        #endregion


        #region Metodos

        public void CarregaImagens()
        {
            try
            {
                var APICarrossel = new APICarrossel();
                var listaCarrossel = APICarrossel.BuscaImagens();

                // With an empty list only the flag is cleared, and Views keeps whatever collection
                // it held before.
                if (listaCarrossel.Count > 0)
                {
                    IsCarrossel = true;
                    // A new collection is assigned instead of refilling the old one, so the Views
                    // setter raises its notification.
                    Views = new ObservableCollection<Models.ImagemCarrossel>(listaCarrossel);
                }
                else
                {
                    IsCarrossel = false;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including the one rethrown by BuscaImagens, reaches the caller as a
                // new Exception carrying only the message.
                throw new Exception(ex.Message);
            }

        }

        #endregion
    }
}
