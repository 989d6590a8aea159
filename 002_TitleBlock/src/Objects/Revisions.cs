/*
 * Holds revision records: RevisionComponents starts its three text fields as empty strings, and
 * Revisions wraps a list of them that starts empty.
 */
using System.Collections.Generic;

namespace TitleBlock.Objects {
    public class RevisionComponents {
        public string Author { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }

        public RevisionComponents() {
            Author = string.Empty;
            Date = string.Empty;
            Description = string.Empty;
        }
    }

    public class Revisions {
        List<RevisionComponents> revisions { get; set; }

        public Revisions() {
            revisions = new List<RevisionComponents>();
        }
    }


}
