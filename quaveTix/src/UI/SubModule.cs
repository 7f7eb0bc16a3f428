/*
 * Holds a named entry with an image name and a visibility flag, and tells listeners of each
 * property assignment. Both constructors set all three properties through their setters, so
 * notifications fire during construction, though no handler can be attached yet at that point.
 * Every setter raises PropertyChanged, even when the new value equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace quaveTix.UI
{
    public class SubModule : INotifyPropertyChanged
    {
        private string name;
        private string imgName;
        private bool isVisible;

        //INotifyPropertyChangedImplementation
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string ImgName
        {
            get { return imgName; }
            set
            {
                imgName = value;
                OnPropertyChanged("ImgName");
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public SubModule(string name, string imgName)
        {
            this.Name = name;
            this.ImgName = imgName;
            // Entries built with the two-argument constructor always start visible.
            this.IsVisible = true;
        }

        public SubModule(string name, string imgName, bool isVisible)
        {
            this.Name = name;
            this.ImgName = imgName;
            this.IsVisible = isVisible;
        }
        private void OnPropertyChanged(string propName)
        {
            // With no subscriber the event is null, so this check avoids a NullReferenceException.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
