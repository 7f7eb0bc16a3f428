#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using quaveTix.Models.RiskAssessment;

#endregion

namespace quaveTix.iOS.UI.Models
{
    /// <summary>
    /// Custom Risk Assessment File Info Class
    /// </summary>
    /// <seealso cref="List{T}" />
    /// <seealso cref="INotifyPropertyChanged" />
    public class RiskAssessmentWorkplaceFileInfoGroup : List<RRiskAssessmentWorkplaceFileInfo>, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The is expanded
        /// </summary>
        private bool isExpanded;

        #endregion

        #region Public Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the file information.
        /// </summary>
        /// <value>The file information.</value>
        public List<RRiskAssessmentWorkplaceFileInfo> FileInfo => this;

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header.</value>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        /// <value>The view.</value>
        public Xamarin.Forms.View View { get; set; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null when Header was never set.
            return Header;
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising safe when nothing has subscribed yet.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // There is no equality check, so every assignment raises both notifications, even
                // when the value is unchanged.
                isExpanded = value;
                // CallerMemberName fills in "IsExpanded" as the property name.
                OnPropertyChanged();
                // ExpandHideIconSource is computed from IsExpanded and has no setter of its own,
                // so it must be announced here or a bound icon keeps showing the old arrow.
                OnPropertyChanged(nameof(ExpandHideIconSource));
            }
        }

        /// <summary>
        /// Gets the file information count.
        /// </summary>
        /// <value>The file info count.</value>
        public string FileInfoCount => $"({FileInfo.Count})";

        /// <summary>
        /// Gets the source of the expand hide icon.
        /// </summary>
        /// <value>The expand hide icon source.</value>
        public string ExpandHideIconSource => IsExpanded ? "ic_expand_less_white" : "ic_expand_more_white";
        #endregion
    }
}
