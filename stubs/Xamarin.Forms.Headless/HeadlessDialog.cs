// Part of the Xamarin.Forms platform for this machine (what the Android head's renderer does):
// an alert or action sheet a page shows, held until the host answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Headless
{
    /// <summary>
    /// Holds one alert or action sheet until Answer or Press picks one of its buttons. Finish then
    /// tells HeadlessPlatform that the dialog is answered. It hands the setting of the page's
    /// awaited result to HeadlessPlatform.BeginInvoke rather than setting it inside the caller.
    /// </summary>
    public class HeadlessDialog
    {
        private readonly AlertArguments _alert;
        private readonly ActionSheetArguments _sheet;

        internal HeadlessDialog(Page page, AlertArguments alert)
        {
            Page = page;
            _alert = alert;
            Title = alert.Title;
            Message = alert.Message;
            Accept = alert.Accept;
            Cancel = alert.Cancel;
            Buttons = new string[0];
        }

        internal HeadlessDialog(Page page, ActionSheetArguments sheet)
        {
            Page = page;
            _sheet = sheet;
            IsActionSheet = true;
            Title = sheet.Title;
            Cancel = sheet.Cancel;
            Destruction = sheet.Destruction;
            Buttons = sheet.Buttons?.ToList() ?? new List<string>();
        }

        public Page Page { get; }
        public bool IsActionSheet { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IReadOnlyList<string> Buttons { get; }

        // Alert: true presses Accept, false presses Cancel. Action sheet: false presses Cancel.
        public void Answer(bool accept)
        {
            if (!IsActionSheet)
                Finish(() => _alert.SetResult(accept));
            else if (accept)
                throw new InvalidOperationException("Choose an action sheet option with Press");
            else
                Press(Cancel);
        }

        // Presses the button with this text.
        public void Press(string button)
        {
            if (!IsActionSheet)
            {
                if (button != Accept && button != Cancel)
                    throw new ArgumentException("The alert has no button " + button);
                Answer(button == Accept);
            }
            else
            {
                if (button != Cancel && button != Destruction && !Buttons.Contains(button))
                    throw new ArgumentException("The action sheet has no option " + button);
                Finish(() => _sheet.SetResult(button));
            }
        }

        private void Finish(Action setResult)
        {
            HeadlessPlatform.Answered(this);
            HeadlessPlatform.BeginInvoke(setResult);
        }

        public override string ToString()
        {
            var buttons = IsActionSheet ? Buttons.Concat(new[] { Destruction, Cancel }) : new[] { Accept, Cancel };
            return (IsActionSheet ? "Action sheet" : "Alert") + " '" + Title + "'" +
                (Message != null ? ": " + Message : "") +
                " [" + string.Join(" | ", buttons.Where(b => b != null)) + "]";
        }
    }
}
