using System;
using LocalizationPortableLib;
using Realms;
using quaveTix.Manager.data;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace quaveTix.Models
{
    /// <summary>
    /// Allows us to store various organisations
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ROrganisation : RealmObject
    {
        /// <summary>
        /// Each new instance gets a fresh GUID as its key, so two organisations with the same oId
        /// are stored as separate records.
        /// </summary>
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        public string oId { get; set; }

        public string oParentId { get; set; }

        public string oName { get; set; }

        public bool hasChildren { get; set; }

        /// <summary>
        /// Realm manages getter-only lists itself; add to this list on a managed object inside a
        /// write transaction rather than replacing it.
        /// </summary>
        public System.Collections.Generic.IList<int> path { get; }

        public override string ToString()
        {
            return oName;
        }


        /// <summary>
        /// Marks the object to indicate whether it has been selected
        /// </summary>
        public bool IsSelected { get; set; }


        /// <summary>
        /// This is useful to know whether any children have been selected
        /// </summary>
        public int NumSelectedChildren { get; set; }

        /// <summary>
        /// Marks whether the organisation lies on the current root path
        /// </summary>
        public bool IsInRootPath { get; set; }


        /// <summary>
        /// Not stored; the label is read on every access, so it follows the current language.
        /// </summary>
        [Ignored]
        public string IdStringWithLabel => $"{Localize.GetString("common_label_id")}: {oId}";


        /// <summary>
        /// Computed through the tree manager each time it is read, so it needs that manager to
        /// already hold this organisation.
        /// </summary>
        public string Path => OrganisationTreeManager.Instance.GetOrganisationFullPath(oId);

        /// <summary>
        /// Fixed display colour, kept out of the database.
        /// </summary>
        [Ignored]
        public Xamarin.Forms.Color Color => Xamarin.Forms.Color.Teal;


        public bool IsSubOrgsIconVisible { get; set; }
    }
}
