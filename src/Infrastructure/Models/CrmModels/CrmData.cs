/*
 * Models a connected CRM: the instance with its authentication state and ruleset, the entities a
 * user can link, and the rules that limit which object types may be chosen and how many.
 * CrmRuleset splits those rules into person and related objects, each a CrmObjectRules holding a
 * list of CrmObjectType entries. Entity and object type names are stored as given but read back in
 * lower case, so code reading Type sees one casing whatever the source sent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels
{
    public class Authentication
    {
        public CrmAuthenticationStatus Status { get; set; }

        public string LoginUrl { get; set; }
    }

    public class CrmAccount
    {
        public string Name { get; set; }

    }

    public class CrmData
    {
        public CrmInstance Instance { get; set; }
        public string CrmLabel { get; set; }
        public bool IsCrmChecked { get; set; }
    }

    public class CrmEntity
    {
        public string Id { get; set; }
        public string ContactId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        private string _type = null;
        public string Type
        {
            get
            {
                // Lower-cases with the current culture, and null stays null; for example "Contact"
                // reads back as "contact".
                return _type?.ToLower();
            }
            set { _type = value; }
        }
        public CrmAccount Account { get; set; }
        /// <summary>
        /// True only when an account is attached and its name has at least one character; a name
        /// made of spaces still counts.
        /// </summary>
        public bool IsAccountNameVisible => Account != null && !string.IsNullOrEmpty(Account.Name);
    }

    public class CrmInstance
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public CrmType Type { get; set; }
        public Authentication Authentication { get; set; }
        public CrmRuleset Ruleset { get; set; }

        /// <summary>
        /// Expression-bodied, so every read builds a fresh instance that callers may change without
        /// affecting anyone else; Id and Ruleset stay null.
        /// </summary>
        public static CrmInstance Default =>
            new CrmInstance()
            {
                Authentication = new Authentication(),
                Name = string.Empty,
                Type = CrmType.None
            };

    }

    public class CrmObjectType
    {
        private string _type = null;
        public string Type
        {
            get
            {
                return _type?.ToLower();
            }
            set { _type = value; }
        }
        public int MaxObjects { get; set; }
        public List<string> DisablesPersonTypes { get; set; }
        public List<string> DisablesRelatedTypes { get; set; }
    }

    public class CrmObjectRules
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Bound to the i18nFieldLabel JSON key; the other members here use their own names.
        /// </summary>
        [JsonProperty(PropertyName = "i18nFieldLabel")]
        public string TranslationFieldLabel { get; set; }
        public string FieldLabel { get; set; }
        public List<CrmObjectType> ObjectTypes { get; set; }
    }

    public class CrmRuleset
    {
        public CrmObjectRules PersonObjects { get; set; }
        public CrmObjectRules RelatedObjects { get; set; }
    }
}
