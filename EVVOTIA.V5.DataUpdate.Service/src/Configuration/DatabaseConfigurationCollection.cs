namespace EVVOTIA.V5.DataUpdate.Service.Configuration
{
    using EVVOTIA.V5.DataUpdate.Shared;
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// Represents user configuration of all the EVVOTIA databases.
    /// </summary>
    [ConfigurationCollection(typeof(DatabaseConfigurationElement), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap, AddItemName = "database")]
    public class DatabaseConfigurationCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </summary>
        /// <returns>A new <see cref="T:System.Configuration.ConfigurationElement"/>.</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Used by the configuration system when reading each "database" entry from the file;
            // it has no country manager until GetConfig assigns one.
            return new DatabaseConfigurationElement();
        }

        /// <summary>
        /// Gets the <see cref="DatabaseConfigurationElement.Id"/> configuration element.
        /// </summary>
        /// <param name="element">The element to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // The Id is the key for lookup, replacement and removal, so two entries with the same
            // Id cannot exist together.
            return element is DatabaseConfigurationElement
            ? ((DatabaseConfigurationElement)element).Id
            : null;
        }
		
		/// <summary>
		/// Converts the list to DatabaseConfiguration objects.
		/// </summary>
		/// <returns></returns>
		public List<DatabaseConfiguration> ToDatabaseConfigurationList()
		{
			var dbConfigurationList = new List<DatabaseConfiguration>();

			foreach (DatabaseConfigurationElement dbElement in this)
			{
				dbConfigurationList.Add(dbElement.ToDatabaseConfiguration());
			}

			return dbConfigurationList;
		}

		/// <summary>
		/// Adds the specified database element. If the collection already contains the database element, it is 
		/// replaced at the same position by the new element.
		/// </summary>
		/// <param name="element">The element.</param>
		public void Add(DatabaseConfigurationElement element)
		{
			// Lookup is by Id, so an element with a new Id is added at the end while an existing
			// Id keeps its position.
			var existingElement = this.BaseGet(element.Id);
			if (existingElement == null)
			{
				BaseAdd(element);
			}
			else
			{
				var index = this.BaseIndexOf(existingElement);

				// The old element is removed first, since adding the same key while it is still
				// present would clash; the new one goes back at the same index, so order is kept.
				BaseRemoveAt(index); // Remove existing element.
				BaseAdd(index, element); // Add new element.
			}
		}

		/// <summary>
		/// Removes an element that has the specified key.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param>
		public void Remove(string key)
		{
			BaseRemove(key);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			BaseClear();
		}
    }
}
