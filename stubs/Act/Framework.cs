// Stand-in for the CRM host's framework SDK (namespaces Act.Framework.* and Act.Shared.Collections):
// not the real product. It holds the database (contacts, groups, histories) loaded from a small
// data file, and the preferences, in memory, with only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Shared.Collections;
using Newtonsoft.Json.Linq;

namespace Act.Shared.Collections
{
    /// <summary>The lists of entities that the framework's managers hand out.</summary>
    public class EntityList<T> : List<T>
    {
        public EntityList(IEnumerable<T> items) : base(items) { }
    }
}

namespace Act.Framework
{
    public class ActFramework
    {
        public Preferences Preferences { get; } = new Preferences();
        public ContactManager Contacts { get; } = new ContactManager();
        public GroupManager Groups { get; } = new GroupManager();
        public HistoryManager Histories { get; } = new HistoryManager();

        /// <summary>
        /// Reads the database from a data file: group names, then contacts with their groups and
        /// histories. Attachment paths are relative to the data file.
        /// </summary>
        public static ActFramework Load(string dataFile)
        {
            var framework = new ActFramework();
            string folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            JObject data = JObject.Parse(File.ReadAllText(dataFile));

            foreach (JToken name in data["groups"])
                framework.Groups.all.Add(new Group((string)name));

            foreach (JToken item in data["contacts"])
            {
                var contact = new Contact((string)item["firstName"], (string)item["lastName"], (string)item["email"]);
                framework.Contacts.all.Add(contact);

                foreach (JToken name in item["groups"] ?? new JArray())
                    framework.Groups.all.First(g => g.Name == (string)name).Members.Add(contact);

                foreach (JToken history in item["histories"] ?? new JArray())
                    framework.Histories.all.Add(new History(contact, (string)history["regarding"], (string)history["details"], DateTime.Today,
                        history["attachment"] == null ? null : Path.Combine(folder, (string)history["attachment"]),
                        (string)history["displayName"]));
            }
            return framework;
        }
    }

    public class Preferences
    {
        public UserPreferences UserPreferences { get; } = new UserPreferences();
        public UserPreferencesDB UserPreferencesDB { get; } = new UserPreferencesDB();
    }

    /// <summary>The logged-on user's own preferences.</summary>
    public class UserPreferences
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>An unset preference reads as an empty string.</summary>
        public string GetStringValue(string key) => values.TryGetValue(key, out string value) ? value : "";
        public void SetStringValue(string key, string value) => values[key] = value;
        public bool PreferenceExists(string key) => values.ContainsKey(key);
        public void RemoveKey(string key) => values.Remove(key);
    }

    /// <summary>Preferences kept in the database, shared by all of its users.</summary>
    public class UserPreferencesDB
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>Null when the preference was never set.</summary>
        public object GetDBPreference(string key) => values.TryGetValue(key, out object value) ? value : null;
        public void SetUpdateGlobalPreferences(string key, string value) => values[key] = value;
    }

    public interface IFilterCriteria
    {
        bool Matches(object entity);
    }

    public class ComparisonFilterCriteria : IFilterCriteria
    {
        public enum Operation { Equals }

        private readonly HistoryFieldDescriptor descriptor;
        private readonly object value;

        public ComparisonFilterCriteria(HistoryFieldDescriptor descriptor, Operation operation, object value)
        {
            this.descriptor = descriptor;
            this.value = value;
        }

        /// <summary>The field's value and the compared value are equal as text.</summary>
        public bool Matches(object entity) =>
            entity is History history && Convert.ToString(descriptor.GetValue(history)) == Convert.ToString(value);
    }
}

namespace Act.Framework.CustomEntities
{
    public enum ParentEntity { Contact }
}

namespace Act.Framework.Contacts
{
    public class Contact
    {
        internal Contact(string firstName, string lastName, string email)
        {
            FirstName = firstName;
            LastName = lastName;
            ValidEmailAddress = email;
        }

        public string FirstName { get; }
        public string LastName { get; }
        public string ValidEmailAddress { get; }

        public override string ToString() => $"{FirstName} {LastName} <{ValidEmailAddress}>";
    }

    public class ContactManager
    {
        internal readonly List<Contact> all = new List<Contact>();

        public EntityList<Contact> GetContacts(object sortCriteria) => new EntityList<Contact>(all);

        /// <summary>Every contact that belongs to one of the groups, each once.</summary>
        public EntityList<Contact> GetContactsFromGroups(GroupList groups, object sortCriteria) =>
            new EntityList<Contact>(groups.SelectMany(g => g.Members).Distinct());
    }
}

namespace Act.Framework.Groups
{
    public class Group
    {
        internal Group(string name) { Name = name; }

        public string Name { get; }
        internal List<Contact> Members { get; } = new List<Contact>();
    }

    public class GroupList : EntityList<Group>
    {
        internal GroupList(IEnumerable<Group> groups) : base(groups) { }
    }

    public class GroupManager
    {
        internal readonly List<Group> all = new List<Group>();

        public GroupList GetGroups(object sortCriteria) => new GroupList(all);
        public GroupList GetGroupAsGroupList(Group group) => new GroupList(new[] { group });
    }
}

namespace Act.Framework.Histories
{
    public enum SystemHistoryType { Custom }

    public enum HistoryField { Regarding }

    public class HistoryType
    {
        public HistoryType(SystemHistoryType type) { Type = type; }

        public SystemHistoryType Type { get; }
    }

    public class HistoryFieldDescriptor
    {
        private readonly HistoryField field;

        public HistoryFieldDescriptor(HistoryField field) { this.field = field; }

        internal object GetValue(History history) => field == HistoryField.Regarding ? history.Regarding : null;
    }

    public class History
    {
        internal History(Contact contact, string regarding, string details, DateTime startTime, string attachmentFileName, string attachmentDisplayName)
        {
            Contact = contact;
            Regarding = regarding;
            Details = details;
            StartTime = startTime;
            AttachmentFileName = attachmentFileName;
            AttachmentDisplayName = attachmentDisplayName;
        }

        public Contact Contact { get; }
        public string Regarding { get; }
        public string Details { get; }
        public DateTime StartTime { get; }
        public string AttachmentFileName { get; }
        public string AttachmentDisplayName { get; }
        internal bool IsPrivate { get; set; }
    }

    public class HistoryManager
    {
        internal readonly List<History> all = new List<History>();

        public History CreateHistory(Contact contact, Guid activityId, HistoryType type, bool isPrivate, DateTime startTime,
            DateTime endTime, string regarding, string details)
        {
            var history = new History(contact, regarding, details, startTime, null, null) { IsPrivate = isPrivate };
            all.Add(history);
            return history;
        }

        /// <summary>The contact's histories that meet every criterion; private ones only when asked for.</summary>
        public EntityList<History> GetHistories(object sortCriteria, Contact contact, IFilterCriteria[] criteria, bool includePrivate) =>
            new EntityList<History>(all.Where(h => h.Contact == contact && (includePrivate || !h.IsPrivate) &&
                (criteria ?? new IFilterCriteria[0]).All(c => c.Matches(h))));
    }
}
