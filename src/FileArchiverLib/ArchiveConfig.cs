/*
 * Reads archive jobs from the application configuration: LoadFromAppConfig fetches the section
 * named ArchiveConfig, whose ArchiveConfigItems collection holds one element per job, keyed by its
 * name. Each ArchiveConfigItem exposes its attributes as typed properties. It converts them into
 * the SourceProperties and DestinationProperties objects that FileArchiver.Archive takes. The
 * collection accepts add, remove and clear child tags, so a configuration can edit the list of
 * jobs it inherits. The date cutoff is worked out when GetSourceProperties is called, not when the
 * section is loaded.
 */
using System;
using System.Configuration;

namespace FileArchiverLib
{
    public class ArchiveConfig : ConfigurationSection
    {
        public ArchiveConfig()
        {
        }

        /// <summary>
        /// Load config from app config
        /// </summary>
        /// <returns>The loaded config</returns>
        public static ArchiveConfig LoadFromAppConfig()
        {
            // The cast assumes the section is registered with this type; GetSection returns null
            // when no section of that name is declared, and that null passes straight back to the
            // caller.
            return (ArchiveConfig)ConfigurationManager.GetSection("ArchiveConfig");
        }

        /// <summary>
        /// Archive Elements
        /// </summary>
        [ConfigurationProperty("ArchiveConfigItems")]
        [ConfigurationCollection(typeof(ArchiveConfigItem), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
        public ArchiveConfigItemCollection ArchiveConfigItems
        {
            get
            {
                // The base indexer returns the collection the configuration system built from the
                // add, remove and clear children of the section.
                return (ArchiveConfigItemCollection)this["ArchiveConfigItems"];
            }
        }
    }

    #region ArchiveConfigItemCollection
    //a collection of elements 
    public class ArchiveConfigItemCollection : ConfigurationElementCollection
    {
        public ArchiveConfigItemCollection()
        {
            // must add one element initially
            ArchiveConfigItem item = (ArchiveConfigItem)this.CreateNewElement();
            // The placeholder goes through Add, so it is keyed by its default name Archive; a
            // configured element with that same name shares its key.
            this.Add(item);
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // AddRemoveClearMap makes add, remove and clear tags valid and lets them alter
                // elements inherited from parent configuration files.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ArchiveConfigItem();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Elements are keyed by their name attribute, so names identify jobs for the string
            // indexer, for Remove(string) and for duplicate detection.
            return ((ArchiveConfigItem)element).Name;
        }

        public ArchiveConfigItem this[int index]
        {
            get
            {
                return (ArchiveConfigItem)BaseGet(index);
            }
            set
            {
                // The setter replaces in place: any element already at the index is removed first,
                // then the new one is inserted at that same position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Hides the base string indexer to look an element up by its name key; BaseGet returns
        /// null when no element has that name.
        /// </summary>
        new public ArchiveConfigItem this[string Name]
        {
            get
            {
                return (ArchiveConfigItem)BaseGet(Name);
            }
        }

        public int IndexOf(ArchiveConfigItem item)
        {
            return BaseIndexOf(item);
        }

        public void Add(ArchiveConfigItem item)
        {
            BaseAdd(item);
        }
        /// <summary>
        /// Routes the single-argument add through the overload with throwIfExists set to false, so
        /// adding an element whose name is already present does not raise an exception.
        /// </summary>
        protected override void BaseAdd(ConfigurationElement element)
        {
            BaseAdd(element, false);
        }

        public void Remove(ArchiveConfigItem item)
        {
            // Removal by name happens only when BaseIndexOf finds the item; otherwise the call
            // does nothing.
            if (BaseIndexOf(item) >= 0)
                BaseRemove(item.Name);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(String name)
        {
            BaseRemove(name);
        }

        public void Clear()
        {
            BaseClear();
        }
    }
    #endregion

    #region ArchiveConfigItem
    public class ArchiveConfigItem : ConfigurationElement
    {
        /// <summary>
        /// Name is the collection key and defaults to Archive, the same name the collection
        /// constructor's placeholder element receives.
        /// </summary>
        [ConfigurationProperty("name", DefaultValue = "Archive", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)this["name"];
            }
            set
            {
                this["name"] = value;
            }
        }

        [ConfigurationProperty("sourceFolder", DefaultValue = "", IsRequired = true, IsKey = false)]
        public string SourceFolder
        {
            get
            {
                return (string)this["sourceFolder"];
            }
            set
            {
                this["sourceFolder"] = value;
            }
        }

        [ConfigurationProperty("searchInFileRegex", DefaultValue = "", IsRequired = false, IsKey = false)]
        public string SearchInFileRegex
        {
            get
            {
                return (string)this["searchInFileRegex"];
            }
            set
            {
                this["searchInFileRegex"] = value;
            }
        }

        [ConfigurationProperty("regularExpression", DefaultValue = "", IsRequired = false, IsKey = false)]
        public string RegularExpression
        {
            get
            {
                return (string)this["regularExpression"];
            }
            set
            {
                this["regularExpression"] = value;
            }
        }

        [ConfigurationProperty("wildCardExpression", DefaultValue = "", IsRequired = false, IsKey = false)]
        public string WildCardExpression
        {
            get
            {
                return (string)this["wildCardExpression"];
            }
            set
            {
                this["wildCardExpression"] = value;
            }
        }

        [ConfigurationProperty("includeSubFolders", DefaultValue = false, IsRequired = false, IsKey = false)]
        public bool IncludeSubFolders
        {
            get
            {
                return (bool)this["includeSubFolders"];
            }
            set
            {
                this["includeSubFolders"] = value;
            }
        }

        /// <summary>
        /// A day offset applied to today's date; negative values move the cutoff into the past, as
        /// traced in GetSourceProperties.
        /// </summary>
        [ConfigurationProperty("archiveBeforeDays", DefaultValue = 0, IsRequired = false, IsKey = false)]
        public int ArchiveBeforeDays
        {
            get
            {
                return (int)this["archiveBeforeDays"];
            }
            set
            {
                this["archiveBeforeDays"] = value;
            }
        }

        [ConfigurationProperty("destinationFolder", DefaultValue = "", IsRequired = true, IsKey = false)]
        public string DestinationFolder
        {
            get
            {
                return (string)this["destinationFolder"];
            }
            set
            {
                this["destinationFolder"] = value;
            }
        }

        [ConfigurationProperty("overwriteFiles", DefaultValue = false, IsRequired = false, IsKey = false)]
        public bool OverwriteFiles
        {
            get
            {
                return (bool)this["overwriteFiles"];
            }
            set
            {
                this["overwriteFiles"] = value;
            }
        }

        [ConfigurationProperty("zipOutput", DefaultValue = false, IsRequired = false, IsKey = false)]
        public bool ZipOutput
        {
            get
            {
                return (bool)this["zipOutput"];
            }
            set
            {
                this["zipOutput"] = value;
            }
        }

        /// <summary>
        /// Kept as a string and matched against DestinationStyle member names in
        /// GetDestinationProperties.
        /// </summary>
        [ConfigurationProperty("destinationStyle", DefaultValue = "ByLastModifiedDate", IsRequired = false, IsKey = false)]
        public string DestinationStyleString
        {
            get
            {
                return (string)this["destinationStyle"];
            }
            set
            {
                this["destinationStyle"] = value;
            }
        }

        /// <summary>
        /// Builds the source half of an archive request; ArchiveBeforeDate starts at DateTime.Today
        /// from the SourceProperties constructor.
        /// </summary>
        public SourceProperties GetSourceProperties()
        {
            SourceProperties properties = new SourceProperties();

            // General properties
            properties.SourceFolder = SourceFolder;
            // The cutoff is today at midnight plus ArchiveBeforeDays. With -30 it becomes thirty
            // days before today. With the default 0 it stays at today, so only files stamped
            // before today pass ValidateSource.
            properties.ArchiveBeforeDate = properties.ArchiveBeforeDate.AddDays(ArchiveBeforeDays);
            properties.IncludeSubFolders = IncludeSubFolders;
            properties.RegularExpression = RegularExpression;
            properties.WildCardExpression = WildCardExpression;
            properties.SearchInFileRegex = SearchInFileRegex;

            return properties;
        }

        public DestinationProperties GetDestinationProperties()
        {
            DestinationProperties properties = new DestinationProperties();

            properties.DestinationFolder = DestinationFolder;
            properties.ZipOutput = ZipOutput;
            properties.OverwriteFiles = OverwriteFiles;

            // The match is exact and case-sensitive. Any other string, including a different
            // capitalization, matches no case and leaves the ByLastModifiedDate default set by the
            // DestinationProperties constructor.
            switch (DestinationStyleString)
            {
                case "ByLastModifiedDate":
                    properties.DestinationStyle = DestinationStyle.ByLastModifiedDate;
                    break;
                case "ByLastModifiedMonth":
                    properties.DestinationStyle = DestinationStyle.ByLastModifiedMonth;
                    break;
                case "ByLastModifiedYear":
                    properties.DestinationStyle = DestinationStyle.ByLastModifiedYear;
                    break;
                case "ByCreatedDate":
                    properties.DestinationStyle = DestinationStyle.ByCreatedDate;
                    break;
                case "ByCreatedMonth":
                    properties.DestinationStyle = DestinationStyle.ByCreatedMonth;
                    break;
                case "ByCreatedYear":
                    properties.DestinationStyle = DestinationStyle.ByCreatedYear;
                    break; 
            }

            return properties;
        }
    }
    #endregion
}
