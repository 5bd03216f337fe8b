using System.Text;
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Formats an Entry's text as it is typed: 'X' in the Mask stands for one typed character, any
    /// other mask character is inserted at its place, and text beyond the mask is cut off.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            // Typed characters without the mask's own literals, placed back into the mask.
            var typed = new StringBuilder();
            foreach (var c in e.NewTextValue)
            {
                if (Mask.IndexOf(c) < 0 || c == 'X')
                {
                    typed.Append(c);
                }
            }

            var result = new StringBuilder();
            var next = 0;
            for (var i = 0; i < Mask.Length && next < typed.Length; i++)
            {
                result.Append(Mask[i] == 'X' ? typed[next++] : Mask[i]);
            }

            var text = result.ToString();
            if (text != entry.Text)
            {
                entry.Text = text;
            }
        }
    }
}
