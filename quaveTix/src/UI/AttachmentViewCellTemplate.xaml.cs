/*
 * Builds a compiled-XAML list cell whose setup catches Realm exceptions and writes them to the
 * console instead of failing construction.
 */
using System;
using Realms.Exceptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentViewCellTemplate : ViewCell
    {
        public AttachmentViewCellTemplate()
        {
            try
            {
                InitializeComponent();
            }
            catch (RealmException err)
            {
                // Only RealmException is caught, so any other exception from InitializeComponent
                // reaches the caller.
                System.Console.WriteLine("AttachmentViewCellTemplate " + err);
            }
            }
    }
}
