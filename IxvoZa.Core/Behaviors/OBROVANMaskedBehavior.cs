/*
 * Reformats an Entry's text through a digit mask on every change and writes the formatted text
 * back into the same Entry.
 */
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace IxvoZa.Core.Behaviors
{
    // Each 'X' of Mask is a digit slot; other mask characters are written into the text as the digits reach them.
    public class OBROVANMaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += TextoAlterado;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= TextoAlterado;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Writing Text raises TextChanged again. The second pass formats to the same string, so
        /// the inequality check ends the loop.
        /// </summary>
        void TextoAlterado(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            string formatado = Formatar(e.NewTextValue);
            if (entry.Text != formatado)
                entry.Text = formatado;
        }

        /// <summary>
        /// Keeps only the digits and fills them into the mask. For example, Mask "XXX.XXX" with
        /// "12a34" gives "123.4", while "123" gives "123", because a literal is written only when a
        /// digit follows it; digits beyond the last slot are dropped.
        /// </summary>
        string Formatar(string texto)
        {
            if (string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(Mask))
                return texto;

            var digitos = texto.Where(char.IsDigit).ToArray();
            var resultado = new StringBuilder();
            int i = 0;
            foreach (char c in Mask)
            {
                if (i == digitos.Length)
                    break;
                resultado.Append(c == 'X' ? digitos[i++] : c);
            }
            return resultado.ToString();
        }
    }
}
