/*
 * Declares the data shapes for update packages, their installation record, patch file names and
 * procedures. V5UpdateInfo and ProcedureInfo are data contracts whose wire names are set per
 * member, so payload keys must match those names, not the C# names. V5UpdateInstallationInfo and
 * PatchFileInfo carry no attributes and serialize under their member names as written.
 */
namespace DocService {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// Wire names mix casings (name, filename, V5UpdateRefId, x64) and are matched exactly.
    /// Renaming a C# property is harmless, but changing a Name stops existing payloads from filling
    /// that member.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class V5UpdateInfo {
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="name")]
        public string Name { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="filename")]
        public string FileName { get; set; }
        
        /// <summary>
        /// A payload without date leaves DateTime.MinValue, and one without V5UpdateRefId leaves
        /// Guid.Empty, since absent members keep their type defaults.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name="date")]
        public System.DateTime Date { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="description")]
        public string Description { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="V5UpdateRefId")]
        public System.Guid V5UpdateRefId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="V5Client")]
        public bool V5Client { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="DUClient")]
        public bool DUClient { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="DUService")]
        public bool DUService { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="x64")]
        public bool x64 { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="SeqNo")]
        public int SeqNo { get; set; }
    }
    
    /// <summary>
    /// Has no contract attributes, so serializers that accept plain types use the lowercase names
    /// installed, patches and installedOn as keys. patches stays null unless the payload or a
    /// caller sets it.
    /// </summary>
    public class V5UpdateInstallationInfo {
        
        public bool installed { get; set; }
        
        public System.Collections.Generic.List<string> patches { get; set; }
        
        public System.DateTime installedOn { get; set; }
    }
    
    /// <summary>
    /// Plain pair of names with no attributes; serializers key them as patchZipFileName and
    /// patchFileName.
    /// </summary>
    public class PatchFileInfo
    {
        
        public string patchZipFileName { get; set; }
        
        public string patchFileName { get; set; }
    }
    
    /// <summary>
    /// Volumes is read from the key vols and NoQuery from noquery, so searches by C# name won't
    /// find these keys in a payload.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ProcedureInfo {
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="name")]
        public string Name { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="displayName")]
        public string DisplayName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="filename")]
        public string FileName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="specs")]
        public bool Specs { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="vols")]
        public bool Volumes { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="noquery")]
        public bool NoQuery { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="function")]
        public string Function { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="date")]
        public System.DateTime Date { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(Name="description")]
        public string Description { get; set; }
        
        /// <summary>
        /// The C# name differs from the wire name. Only the wire name "evvotiaINIEntry" matters
        /// for serialization.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name="evvotiaINIEntry")]
        public string JATOINIEntry { get; set; }
        
        /// <summary>
        /// A procedure entry without licensed reads as false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name="licensed")]
        public bool Licensed { get; set; }
    }
}
