namespace ReceiverLaunchParametersDto
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [XmlRoot(Namespace = ReceiverLaunchParametersDto.LAUNCH_PARAMETERS_NAMESPACE, ElementName = ReceiverLaunchParametersDto.ROOT_ELEMENT)]
    [Serializable]
    public class ReceiverLaunchParametersDto : IClientParameters
    {
        /// <summary>
        /// Namespace and root element name must match what the receiving service expects; changing
        /// either makes the document unreadable to it.
        /// </summary>
        internal const string LAUNCH_PARAMETERS_NAMESPACE = "http://obrotro.com/delivery-services/1-0/launchparams";
        internal const string ROOT_ELEMENT = "launchparams";

        /// <summary>
        /// The Order values fix the element sequence in the XML output; new members need a unique
        /// Order, and every XmlElement member in the class must carry one.
        /// </summary>
        [XmlElement("deviceId", Order = 1)]
        public string DeviceId { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool DeviceIdSpecified
        {
            // XmlSerializer looks for a public bool named <Property>Specified and skips the
            // element when it returns false, so renaming either half breaks the conditional
            // output.
            get
            {
                // An empty string still counts as set and is written as an empty element; only
                // null suppresses it.
                return DeviceId != null;
            }
        }

        [XmlElement("clientName", Order = 2)]
        public string ClientName { get; set; }

        /// <summary>
        /// Without this property a null ClientName would be omitted anyway, but a non-null empty
        /// value is still written, matching the other string members.
        /// </summary>
        [XmlIgnore]
        public bool ClientNameSpecified
        {
            get
            {
                return ClientName != null;
            }
        }

        [XmlElement("clientAddress", Order = 3)]
        public string ClientAddress { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ClientAddressSpecified
        {
            get
            {
                return ClientAddress != null;
            }
        }

        /// <summary>
        /// Nullable enums cannot be written by XmlSerializer as nil here; the Specified property
        /// keeps a null value from being serialised at all.
        /// </summary>
        [XmlElement("audio", Order = 4)]
        public AudioTypeDto? AudioType { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool AudioTypeSpecified
        {
            get
            {
                return AudioType != null;
            }
        }

        [XmlElement("colorDepth", Order = 5)]
        public ColorDepthTypeDto? ColorDepth { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ColorDepthSpecified
        {
            get
            {
                return ColorDepth != null;
            }
        }

        [XmlElement("display", Order = 6)]
        public DisplayTypeDto? Display { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool DisplaySpecified
        {
            get
            {
                return Display != null;
            }
        }

        /// <summary>
        /// No range is enforced; any int, including zero or negative values, is written as given.
        /// </summary>
        [XmlElement("displayPercent", Order = 7)]
        public int? DisplayPercent { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool DisplayPercentSpecified
        {
            get
            {
                return DisplayPercent != null;
            }
        }

        /// <summary>
        /// When set, both width and height are always written, even if they are zero.
        /// </summary>
        [XmlElement("displayAbsolute", Order = 8)]
        public Size2DDto DisplayAbsolute { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool DisplayAbsoluteSpecified
        {
            get
            {
                return DisplayAbsolute != null;
            }
        }

        /// <summary>
        /// The Specified getter has no setter, so these flags only affect output; on
        /// deserialisation the value is inferred from whether the nullable property was filled.
        /// </summary>
        [XmlElement("transparentKeyPassthrough", Order = 9)]
        public TransparentKeyTypeDto? TransparentKeyPassthrough { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool TransparentKeyPassthroughSpecified
        {
            get
            {
                return this.TransparentKeyPassthrough != null;
            }
        }

        /// <summary>
        /// Booleans are written as the XML schema literals true or false, for example
        /// SpecialFolderRedirection = false produces
        /// &lt;specialFolderRedirection&gt;false&lt;/specialFolderRedirection&gt;.
        /// </summary>
        [XmlElement("specialFolderRedirection", Order = 10)]
        public bool? SpecialFolderRedirection { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool SpecialFolderRedirectionSpecified
        {
            get
            {
                return SpecialFolderRedirection != null;
            }
        }

        [XmlElement("clearTypeRemoting", Order = 11)]
        public bool? ClearTypeRemoting { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ClearTypeRemotingSpecified
        {
            get
            {
                return ClearTypeRemoting != null;
            }
        }

        [XmlElement("virtualComPort", Order = 12)]
        public bool? VirtualComPort { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool VirtualComPortSpecified
        {
            get
            {
                return VirtualComPort != null;
            }
        }

        [XmlElement("comPortMapping", Order = 13)]
        public bool? ComPortMapping { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ComPortMappingSpecified
        {
            get
            {
                return ComPortMapping != null;
            }
        }

        [XmlElement("clientPrinter", Order = 14)]
        public bool? ClientPrinter { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ClientPrinterSpecified
        {
            get
            {
                return ClientPrinter != null;
            }
        }

        [XmlElement("showDesktopViewer", Order = 15)]
        public bool? ShowDesktopViewer { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ShowDesktopViewerSpecified
        {
            get
            {
                return this.ShowDesktopViewer != null;
            }
        }

        [XmlElement("launcher", Order = 16)]
        public string Launcher { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool LauncherSpecified
        {
            get
            {
                return Launcher != null;
            }
        }

        [XmlElement("title", Order = 17)]
        public string Title { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool TitleSpecified
        {
            get
            {
                return Title != null;
            }
        }

        [XmlElement("template", Order = 18)]
        public string Template { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool TemplateSpecified
        {
            get
            {
                return Template != null;
            }
        }

        [XmlElement("createFileFetchTicket", Order = 19)]
        public bool? CreateFileFetchTicket { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool CreateFileFetchTicketSpecified
        {
            get
            {
                return this.CreateFileFetchTicket != null;
            }
        }

        /// <summary>
        /// Written as a plain integer literal, e.g. 42 becomes &lt;startSCD&gt;42&lt;/startSCD&gt;.
        /// </summary>
        [XmlElement("startSCD", Order = 20)]
        public long? StartScd { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool StartScdSpecified
        {
            get
            {
                return this.StartScd != null;
            }
        }

        [XmlElement("startIFDCD", Order = 21)]
        public long? StartIfdcd { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool StartIfdcdSpecified
        {
            get
            {
                return this.StartIfdcd != null;
            }
        }

        [XmlElement("shareFileData", Order = 22)]
        public string ShareFileData { get; set; }

        // Required for conditional serialization support
        // When the field is not set, the element is NOT sent in the POST
        [XmlIgnore]
        public bool ShareFileDataSpecified
        {
            get
            {
                return ShareFileData != null;
            }
        }
    }

    [SuppressMessage("Microsoft.Design", "CA0072:AvoidCyclicalReferences")]
    [Serializable]
    public class Size2DDto
    {
        /// <summary>
        /// Width and height are non-nullable, so an unset Size2DDto still serialises both as 0.
        /// </summary>
        [XmlElement("width", Order = 1)]
        public int Width { get; set; }

        [XmlElement("height", Order = 2)]
        public int Height { get; set; }
    }

    [Serializable]
    public enum AudioTypeDto
    {
        /// <summary>
        /// The XmlEnum name, not the numeric value, is what appears in the XML; e.g.
        /// AudioTypeDto.Medium is written as "medium".
        /// </summary>
        [XmlEnum("off")]
        Off = 0,

        [XmlEnum("low")]
        Low = 1,

        [XmlEnum("medium")]
        Medium = 2,

        [XmlEnum("high")]
        High = 3
    }

    /// <summary>
    /// Values start at 1, so default(ColorDepthTypeDto) is 0, which has no XmlEnum name and makes
    /// serialisation throw if it ever reaches the writer.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
    [Serializable]
    public enum ColorDepthTypeDto
    {
        /// <summary>
        /// The wire value is the string "16", not the member's numeric value 1.
        /// </summary>
        [XmlEnum(Name = "16")]
        Colors16 = 1,

        [XmlEnum(Name = "256")]
        Colors256 = 2,

        [XmlEnum("high")]
        High = 3,

        [XmlEnum("truecolor")]
        TrueColor = 4
    }

    /// <summary>
    /// Like the colour depth enum, 0 is not a defined member, so an uninitialised value cannot be
    /// serialised.
    /// </summary>
    [Serializable]
    public enum DisplayTypeDto
    {
        [XmlEnum(Name = "seamless")]
        Seamless = 1,

        [XmlEnum(Name = "percent")]
        Percent = 2,

        [XmlEnum(Name = "absolute")]
        Absolute = 3,

        [XmlEnum(Name = "fullscreen")]
        Fullscreen = 4
    }

    /// <summary>
    /// Exposes only the identity and share-data values for read access, without the display and
    /// redirection settings.
    /// </summary>
    public interface IClientParameters
    {
        string DeviceId { get; }
        string ClientName { get; }
        string ClientAddress { get; }
        string ShareFileData { get; }
    }

    /// <summary>
    /// Numbering starts at 1, so 0 is not a valid value for serialisation.
    /// </summary>
    [Serializable]
    public enum TransparentKeyTypeDto
    {
        [XmlEnum(Name = "local")]
        Local = 1,

        [XmlEnum(Name = "remote")]
        Remote = 2,

        [XmlEnum(Name = "fullscreenonly")]
        FullscreenOnly = 3
    }
}
