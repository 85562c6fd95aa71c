/*
 * Defines serializable telemetry payloads. Building a TelemetryBase with a version reads OS
 * details from the registry and stores a cleaned, length-capped version string. The event
 * subclasses add an event id that is left out of the XML, plus a result text and a numeric
 * installer source. InstallationTelemetryDetails carries launch context to another process by
 * rendering itself as command-line arguments.
 */
using Microsoft.Win32;
using Intel.DSA.CommonCore.Controllers.Computer;
using System.Xml.Serialization;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class TelemetryOSDetails
    {
        public string Description { get; set; }

        public string Version { get; set; }

        public string Build { get; set; }

        public string Release { get; set; }

        public TelemetryOSDetails()
        {
            // All four values come from the Windows NT CurrentVersion key, and each read that
            // fails gives null, so OS details can be partly filled.
            var controller = new UninstallerRegistryController();
            Description = GetOSValueFromRegistry(controller, "ProductName");
            Version = GetOSValueFromRegistry(controller, "CurrentVersion");
            Build = GetOSValueFromRegistry(controller, "CurrentBuild");
            Release = GetOSValueFromRegistry(controller, "ReleaseId");
        }

        /// <summary>
        /// Any exception from the controller, such as a missing key or value, is swallowed and null
        /// is returned.
        /// </summary>
        private string GetOSValueFromRegistry(UninstallerRegistryController registryController, string valueName)
        {
            string value;
            try
            {
                value = registryController.GetStringValue(RegistryHive.LocalMachine,
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", valueName);
            }
            catch
            {
                value = null;
            }
            return value;
        }
    }

    public class InitializedInstallationTelemetryResult
    {
        public string InstallationId { get; set; }
        public SourceEnvironment SourceEnvironment { get; set; }
        public InstallationTelemetryDetails InstallationTelemetryDetails { get; set; }
    }

    /// <summary>
    /// Telemetry details that are passed on as command line arguments because the current environment cannot always be relied on to read them.
    /// </summary>
    [DataContract]
    public class InstallationTelemetryDetails
    {
        [DataMember]
        public SourceEnvironment? SourceEnvironment { get; set; }
        [DataMember]
        public TelemetryInvokedProgramName? InvokedProgramName { get; set; }
        [DataMember]
        public TelemetryRequestInitiator? RequestInitiator { get; set; }
        [DataMember]
        public List<int> CallingProcessIdFilters { get; set; }

        /// <summary>
        /// Each optional value that is set emits "name=value " with a trailing space, and each
        /// process id emits " name=id" with a leading space. The final Trim removes only the outer
        /// spaces. Example: a source environment "e" and ids 4 and 7 give "S=e  P=4 P=7", with a
        /// double space between the groups.
        /// </summary>
        public string CommandLineArgs
        {
            get
            {
                var sb = new StringBuilder();
                if (SourceEnvironment.HasValue)
                {
                    sb.Append($"{TelemetryCommandLineArg.DsaSourceEnvironment}={SourceEnvironment} ");
                }

                if (InvokedProgramName.HasValue)
                {
                    sb.Append($"{TelemetryCommandLineArg.DsaInvokedProgramName}={InvokedProgramName.Value} ");
                }

                if (RequestInitiator.HasValue)
                {
                    sb.Append($"{TelemetryCommandLineArg.DsaRequestInitiator}={RequestInitiator.Value} ");
                }

                // This loop needs CallingProcessIdFilters to be non-null, which both constructors
                // ensure.
                foreach (var id in CallingProcessIdFilters)
                {
                    sb.Append($" {CommonConstants.CALLING_PROCESS_ID_ARGNAME}={id}");
                }

                return sb.ToString().Trim(' ');
            }
        }

        public InstallationTelemetryDetails()
        {
            CallingProcessIdFilters = new List<int>();
        }

        /// <summary>
        /// Chaining to this() creates the id list before the optional values are assigned.
        /// </summary>
        public InstallationTelemetryDetails(SourceEnvironment? sourceEnvironment, TelemetryInvokedProgramName? invokedProgramName = null, TelemetryRequestInitiator? requestInitiator = null) : this()
        {
            SourceEnvironment = sourceEnvironment;
            InvokedProgramName = invokedProgramName;
            RequestInitiator = requestInitiator;
        }
    }

    [XmlRoot("DSAEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryBase
    {
        private string _dsaVersion;

        public TelemetryOSDetails OS { get; set; }

        [XmlElement(IsNullable = true)]
        public string DSAVersion
        {
            set
            {
                // The value passes through RemoveNewLines and then Truncate(20); the ?. operator
                // stores null as null.
                _dsaVersion = value?.RemoveNewLines().Truncate(20);
            }
            get { return _dsaVersion; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it leaves OS and DSAVersion null.
        /// </summary>
        public TelemetryBase()
        {
        }

        public TelemetryBase(string version)
            : this()
        {
            // Constructing OS reads the registry, so each versioned construction performs four
            // registry reads.
            OS = new TelemetryOSDetails();
            DSAVersion = version;
        }
    }

    [XmlRoot("DSAEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventBase : TelemetryBase
    {
        /// <summary>
        /// XmlIgnore keeps EventId in memory only, so it is not written to the XML and is not
        /// restored when the XML is read back.
        /// </summary>
        [XmlIgnore]
        public TelemetryEventIds EventId { get; set; }

        public TelemetryEventBase()
        {
        }

        public TelemetryEventBase(string version)
            : base(version)
        {
        }
    }

    [XmlRoot("DSAAppInstallEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventAppBase : TelemetryEventBase
    {
        [XmlElement(IsNullable = true)]
        public string Result { get; set; }

        public int Source { get; set; }

        public TelemetryEventAppBase()
        {
        }

        public TelemetryEventAppBase(string result, TelemetryInstallerType source, string version)
            : base(version)
        {
            Result = result;
            // Source holds the enum's numeric value, for example 2 for a member whose value is 2,
            // so the XML carries the number rather than the name.
            Source = (int)source;
        }
    }

    [XmlRoot("DSAAppUninstallEvent", Namespace = "https://www.vendor.example")]
    public class TelemetryEventAppUninstall : TelemetryEventAppBase
    {
        public TelemetryEventAppUninstall()
        {
        }

        public TelemetryEventAppUninstall(string result, TelemetryInstallerType source, string version)
            : base(result, source, version)
        {
            // Only this constructor sets EventId; the parameterless one leaves it at the enum's
            // default value.
            EventId = TelemetryEventIds.AppUninstall;
        }
    }
}
