/*
 * Holds the list of most searched places and turns a tap on one into a selection. The tapped
 * place's count is updated through PlaceManager, and then the OnPlaceSelected callback, if one is
 * set, receives the place's objectId.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using quaveTix.Core;

namespace quaveTix.UI.ViewModel.Places
{
    public class MostSearchedPlacesViewModel : BaseViewModel
    {
        private List<RPlace> mostSearchedPlaces;

        public ICommand OnPlaceTapped { get; set; }
        public Action<string> OnPlaceSelected { get; set; }

        public List<RPlace> MostSearchedPlaces
        {
            get => mostSearchedPlaces;
            set
            {
                mostSearchedPlaces = value;
                RaisePropertyChanged("MostSearchedPlaces");
            }
        }
        

        public MostSearchedPlacesViewModel()
        {
            MostSearchedPlaces = new List<RPlace>();

            // The command parameter must be an RPlace. The count update runs before the callback
            // is invoked.
            OnPlaceTapped = new Command<RPlace>((place) =>
            {
                string objectId = place.objectId;
                PlaceManager.UpdateMostPlaceSelectionCount(objectId);
                OnPlaceSelected?.Invoke(objectId);
            });

        }
    }

}
