/*
 * Wraps one audit-track model for a list row and supplies its search key. Each getter reads
 * Model.Syanm directly, so Model and Syanm must be set before any property is read. The setters
 * only store a private field and raise a change notification when the stored value is empty or
 * differs.
 */
using Tortenix.Core.Models;
using System;

namespace Tortenix.Core.ViewModels
{
    public class AuditTrackViewModel: BaseTortenixViewModel<AuditTrackModel, object>
    {
        private int id;
        public int Id
        {
            // A null Model or Syanm throws here instead of returning a default.
            get { return Model.Syanm.ID; }
            set
            {
                // When the stored id is 0, a notification is raised even if the new value is also
                // 0.
                if (id == 0 || !id.Equals(value))
                {
                    id = value;
                    RaisePropertyChanged(() => Id);
                }
            }
        }

        private string aname;
        public string Aname
        {
            get { return Model.Syanm.Aname; }
            set
            {
                // A null stored name always raises, so the first assignment notifies even when the
                // value is null.
                if (aname == null || !aname.Equals(value))
                {
                    aname = value;
                    RaisePropertyChanged(() => Aname);
                }
            }
        }

        private string anrede;
        public string Anrede
        {

            get { return Model.Syanm.Anrede; }
            set
            {
                if (anrede == null || !anrede.Equals(value))
                {
                    anrede = value;
                    RaisePropertyChanged(() => Anrede);
                }
            }
        }

        private string email;
        public string Email
        {
            get {return Model.Syanm.Email; }
            set
            {
                if (email == null || !email.Equals(value))
                {
                    email = value;
                    RaisePropertyChanged(() => Email);
                }
            }
        }

        public AuditTrackViewModel()
        {
        }

        public override string GetSearchKey()
        {
            // Both parts are trimmed before the key is built, for example " A " and "B " become
            // "A" and "B". A null Anrede or Aname throws here.
            return SearchService.CreateSearchKey(new[] { Anrede.Trim(), Aname.Trim() }, false);
        }
    }
}
