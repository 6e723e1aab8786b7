/*
 * Maps a configuration section of worker entries, each added with an "add" element, onto typed
 * objects. Each entry exposes one worker's database, server, login and option settings. The
 * collection keys elements by their id, and entries without an id get a generated GUID.
 */
using log4net;
using System;
using System.Configuration;

namespace DorveDex
{
    public class WorkersConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("Workers", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(WorkerCollection), AddItemName = "add")]
        public WorkerCollection Workers { get { return (WorkerCollection)base["Workers"]; } }
    }

    public class WorkerCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Indexes by position in the collection, not by the id key.
        /// </summary>
        public WorkerConfig this[int index] { get { return (WorkerConfig)BaseGet(index); } }

        protected override ConfigurationElement CreateNewElement()
        {
            return new WorkerConfig();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Because the constructor fills in an id, elements without one still get distinct
            // keys.
            return ((WorkerConfig)element).ID;
        }
    }

    public class WorkerConfig : ConfigurationElement
    {

        public WorkerConfig()
        {
            // At construction the id still holds its empty default, so a GUID is set here. An
            // explicit id attribute read from the file then overwrites it.
            if (String.IsNullOrEmpty(this.ID))
                this.ID = Guid.NewGuid().ToString();
        }

        [ConfigurationProperty("id", DefaultValue = "", IsRequired = false, IsKey = true)]
        public string ID
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }

        /// <summary>
        /// When the attribute is absent, the worker uses MySQL.
        /// </summary>
        [ConfigurationProperty("DBType", DefaultValue = DBType.MySQL, IsRequired = false)]
        public DBType DBType
        {
            get { return (DBType)base["DBType"]; }
        }

        /// <summary>
        /// The attribute is required, so a missing ConnectionString fails loading rather than
        /// yielding the empty default.
        /// </summary>
        [ConfigurationProperty("ConnectionString", DefaultValue = "", IsRequired = true)]
        public string ConnectionString
        {
            get
            {
                return (string)base["ConnectionString"];
            }
        }

        [ConfigurationProperty("UsePOP3PumpSettings", DefaultValue = true, IsRequired = false)]
        public bool UsePOP3PumpSettings
        {
            get
            {
                return (bool)base["UsePOP3PumpSettings"];
            }
        }

        [ConfigurationProperty("ServerAddress", DefaultValue = "127.0.0.1", IsRequired = true)]
        public string ServerAddress
        {
            get
            {
                return (string)base["ServerAddress"];
            }
        }

        /// <summary>
        /// An omitted port resolves to 9011.
        /// </summary>
        [ConfigurationProperty("ServerPort", DefaultValue = 9011, IsRequired = false)]
        public int ServerPort
        {
            get
            {
                return (int)base["ServerPort"];
            }
        }

        /// <summary>
        /// Held as one raw string, empty when not configured.
        /// </summary>
        [ConfigurationProperty("Extensions", DefaultValue = "", IsRequired = false)]
        public string Extensions
        {
            get
            {
                return (string)base["Extensions"];
            }
        }

        [ConfigurationProperty("Login", DefaultValue = "", IsRequired = true)]
        public string Login
        {
            get
            {
                return (string)base["Login"];
            }
        }

        /// <summary>
        /// Optional, unlike Login, so a worker can be configured with an empty password.
        /// </summary>
        [ConfigurationProperty("Password", DefaultValue = "", IsRequired = false)]
        public string Password
        {
            get
            {
                return (string)base["Password"];
            }
        }

        [ConfigurationProperty("AutoCreate", DefaultValue = "false", IsRequired = false)]
        public bool AutoCreate
        {
            get
            {
                return (bool)base["AutoCreate"];
            }
        }

        [ConfigurationProperty("RawExtraData", DefaultValue = "false", IsRequired = false)]
        public bool RawExtraData
        {
            get
            {
                return (bool)base["RawExtraData"];
            }
        }
    }
}
