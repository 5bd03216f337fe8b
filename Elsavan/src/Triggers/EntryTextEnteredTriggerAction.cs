/*
 * Trigger action for Entry controls; Xamarin.Forms calls Invoke with the Entry whenever its
 * trigger fires.
 */
using Xamarin.Forms;

namespace Elsavan.Triggers
{
    public class EntryTextEnteredTriggerAction : TriggerAction<Entry>
    {
        protected override void Invoke(Entry entry)
        {
        }
    }
}
