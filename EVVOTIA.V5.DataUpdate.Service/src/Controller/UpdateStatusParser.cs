namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Class for parsing MfgData.xml
    /// </summary>
    public static class UpdateStatusParser
    {
        #region Member Variables

        /// <summary>
        /// Shared by both public overloads and set only once, in the static constructor.
        /// </summary>
        private static XmlReaderSettings xmlReaderSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="UpdateStatusParser"/> class.
        /// </summary>
        static UpdateStatusParser()
        {
            // With character checking off, characters that are not valid XML in the feed do not
            // stop parsing.
            xmlReaderSettings = new XmlReaderSettings { CheckCharacters = false };
        }

        #endregion

        #region Member Methods

        /// <summary>
        /// The Parse method does the actual parsing and instantiates a <see cref="UpdateItem"/> for each entry
        /// it finds in the passed-in stream
        /// </summary>
        /// <param name="statusFile">The status file.</param>
        /// <returns>
        /// An enumerable containing updates.
        /// </returns>
        public static IEnumerable<IUpdateItem> Parse(Stream statusFile)
        {
            using (var xmlReader = XmlReader.Create(statusFile, xmlReaderSettings))
            {
                // Deserialization finishes before the reader is disposed, because Parse(XmlReader)
                // returns a collection that has already been built rather than a deferred query.
                return Parse(xmlReader);
            }
        }

        /// <summary>
        /// Parses the specified MFG data file.
        /// </summary>
        /// <param name="statusFile">The MFG data file.</param>
        /// <returns>An enumerable containing updates.</returns>
        public static IEnumerable<IUpdateItem> Parse(TextReader statusFile)
        {
            using (var xmlReader = XmlReader.Create(statusFile, xmlReaderSettings))
            {
                return Parse(xmlReader);
            }
        }

        /// <summary>
        /// Parses the MFG data file using the specified <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="statusXmlReader">The status file XML reader.</param>
        /// <returns>An enumerable containing updates.</returns>
        private static IEnumerable<IUpdateItem> Parse(XmlReader statusXmlReader)
        {
            // A new serializer is built for every call.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateStatus));
            UpdateStatus status = (UpdateStatus)xmlSerializer.Deserialize(statusXmlReader);
            // This can be null if the document has no update entries, depending on how
            // UpdateStatus declares Updates.
            return status.Updates;
        }

        #endregion
    }
}
