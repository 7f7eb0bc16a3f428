/*
 * Stores a list of users with an integer tag as a Realm record, keyed by a string primary key
 * filled with a new GUID on construction.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace quaveTix.Models
{
    [Preserve(AllMembers = true)]
    public class RSelectableUsers : RealmObject
    {


        /// <summary>
        /// 
        /// Constructor
        /// 
        /// </summary>
        [Preserve(AllMembers = true)]
        public RSelectableUsers()
        {
            // A fresh GUID per instance keeps new records from colliding on the primary key unless
            // objectId is set again later.
            objectId = Guid.NewGuid().ToString();
        }


        /// <summary>
        /// 
        /// Object ID - PRIMARY KEY
        /// 
        /// </summary>
        [PrimaryKey]
        public string objectId { get; set; }


        /// <summary>
        /// 
        /// Users
        /// 
        /// </summary>
        public IList<RUsers> users { get; }

        public int tag { get; set; }

    }
}
