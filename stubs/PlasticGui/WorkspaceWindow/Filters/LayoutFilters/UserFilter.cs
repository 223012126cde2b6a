// Stand-in for the layout filters of the client library: the users a list is filtered by, and a user of the filter list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public class UserFilter : IListFilter<UserFilterModel>
    {
        public List<SEID> Seids { get; }
        public List<string> UserNames { get; }
        public string FilterName { get; set; }

        [JsonConstructor]
        public UserFilter(List<SEID> seids, List<string> userNames, string filterName)
        {
            Seids = seids;
            UserNames = userNames;
            FilterName = filterName;
        }

        public UserFilter(List<SEID> seids, string filterName)
            : this(seids, seids.Select(seid => seid?.Data).ToList(), filterName)
        {
        }

        public bool Contains(UserFilterModel model)
        {
            return Seids.Contains(model.ResolvedUser.User);
        }
    }

    public class UserFilterModel : IListFilterModel<UserFilterModel>
    {
        public ResolvedUser ResolvedUser { get; }
        public string Id { get { return ResolvedUser.User.Data; } }
        public string FullName { get { return ResolvedUser.Name; } }
        public string DisplayName { get { return ResolvedUser.Name; } }
        public bool IsCurrent { get; private set; }
        public bool IsSelected { get; set; } = true;

        public static List<UserFilterModel> ToModel(List<ResolvedUser> users)
        {
            return users.Select(user => new UserFilterModel(user)).ToList();
        }

        public static UserFilterModel ToModel(ResolvedUser user)
        {
            return user == null ? null : new UserFilterModel(user) { IsCurrent = true };
        }

        public void UpdateCurrent(UserFilterModel current)
        {
            IsCurrent = current != null && current.Id == Id;
        }

        public int CompareTo(UserFilterModel other)
        {
            return string.Compare(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        UserFilterModel(ResolvedUser user)
        {
            ResolvedUser = user;
        }
    }
}
