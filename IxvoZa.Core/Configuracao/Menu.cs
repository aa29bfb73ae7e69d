/*
 * Describes the side menu's colours and items and the page watermark; each item carries an icon, a
 * title, a command or type, a sort position and an object array.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IxvoZa.Core.Configuracao
{
    public class Menu
    {
        public string fundoCor { get; set; }
        public string textoCor { get; set; }
        public string cabecalhoFundoCor { get; set; }
        public string cabecalhoTextoCor { get; set; }
        public string rodapeFundoCor { get; set; }
        public string rodapeTextoCor { get; set; }
        public string usuarioFundoCor { get; set; }
        public string usuarioTextoCor { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check.
        /// </summary>
        public List<MenuItem> itens { get; set; } = new List<MenuItem>();
        public bool ordernar { get; set; }
        public Point? tamanhoIcones { get; set; }
    }

    public class MenuItem
    {
        public string Icone { get; set; }
        public string Titulo { get; set; }
        public string Comando { get; set; }
        public Type Tipo { get; set; }
        public int Ordem { get; set; }
        public object[] Parametros { get; set; }
    }

    public class MarcaDagua
    {
        public Aspect aspecto { get; set; }
        public bool exibir { get; set; }
        public string imagem { get; set; }
        public double opacidade { get; set; }
        public LayoutOptions opcoesVerticais { get; set; }
    }
}
