/*
 * Describes a dialog with a title, text and button labels. Show hands the whole object to the
 * platform IInputPopupDialog service. OnInputPopupClosed raises InputPopupClosed with the entered
 * text and the chosen button for any subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quaveTix.Interfaces;
using Xamarin.Forms;

namespace quaveTix.UI.Helper
{
    public class InputPopup
    {
        public event EventHandler<InputPopupClosedArgs> InputPopupClosed;

        public class  InputPopupClosedArgs : EventArgs
        {
            public string Text { get; set; }
            public string Button { get; set; }
        }

        public string Title { get; set;}
        public string Text { get; set;}

        public List<string> Buttons { get; set; }


        public InputPopup(string title, string text, params String[] buttons)
        {
            Title = title;
            Text = text;
            // The params array is copied into a list, in the order given.
            Buttons = buttons.ToList();
        }

       public void OnInputPopupClosed(InputPopupClosedArgs arg)
        {
             InputPopupClosed?.Invoke(this, arg);
        }

        public void Show()
        {
            DependencyService.Get<IInputPopupDialog>().ShowPopup(this);
        }
    }
}
