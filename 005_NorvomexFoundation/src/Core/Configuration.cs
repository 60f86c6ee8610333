/*
 * Holds the persisted user and application settings as a data contract with an empty namespace, so
 * each [DataMember] property becomes one element in the serialized form. The LogLevel property
 * itself is not a member; its value is carried by LogLevelString, which the LogLevel setter keeps
 * in step.
 */
using System.Runtime.Serialization;
using NLog;

namespace Norvomex.Foundation.Core
{
	[DataContract(Namespace = "")]
	public class Configuration
	{
		[DataMember]
		public CoreAvatar Avatar { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string SavePath { get; set; }

		[DataMember]
		public string UserID { get; set; }

		[DataMember]
		public string Channel { get; set; }

		[DataMember]
		public bool IsMainFamilly { get; set; }

		[DataMember]
		public string InstalledVersion { get; set; }

		[DataMember]
		public string UpgradeChannel { get; set; }

		[DataMember]
		public long FeedbackSubmiteCount { get; set; }

		[DataMember]
		public bool IsFirstRunAfterInstalled { get; set; }

		[DataMember]
		public bool UserExImprovementDebug { get; set; }

		[DataMember]
		public bool IsSecured { get; set; }

		[DataMember]
		public CoreSecurityTransferMode SecurityTransferMode { get; set; }

        [DataMember]
		public bool? IsPromptFirst { get; set; }

        [DataMember]
		public bool IsCollectMetrics { get; set; }

		[DataMember]
		public bool IsGuide { get; set; }

		[DataMember]
		public int Seed1 { get; set; }
		[DataMember]
		public int Seed2 { get; set; }

		[DataMember]
		public string Contrasenya { get; set; }

		[DataMember]
		public bool ShowContrasenya { get; set; }

		[DataMember]
		public bool FixedContrasenya { get; set; }

		/// <summary>
		/// Serialized under the element name LogLevel, it holds an NLog level name, such as the one
		/// the LogLevel setter writes.
		/// </summary>
		[DataMember(Name = "LogLevel")]
		public string LogLevelString { get; set; }

		private LogLevel logLevel;
		public LogLevel LogLevel
		{
			get { return logLevel; }
			set
			{
				// A null level falls back to Error, and the level's name is copied across so the
				// serialized string always matches the level last set here.
				logLevel = value ?? LogLevel.Error;
				LogLevelString = logLevel.Name;
			}
		}

		[DataMember]
		public int EventSN { get; set; }

		[DataMember]
		public System.DateTime InstalledTime { get; set; }
	}
}
