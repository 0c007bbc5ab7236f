/*
 * Keeps process-wide settings in static state: the static constructor derives the data, log and
 * config paths under the user's local application data folder, installs default options and then
 * loads saved ones. LoadOptions and SaveOptions exchange the options with the config file as a
 * one-element list, and both log and swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using SelsaRen.Common.Logging;
using SelsaRen.Manage.Shared;

namespace SelsaRen.Manage.UI.Classes
{
	internal class ApplicationSettings
	{
		private const string CONFIG_FILENAME = "WelteNia.cfg";
		private const string LOG_FOLDER = "Log";


		static ApplicationSettings()
		{
			DataFolder = string.Format(@"{0}\SelsaRen\{1}",
									   System.Environment.GetFolderPath(
										   System.Environment.SpecialFolder.LocalApplicationData),
									   "WelteNia");
			LogFolder = Path.Combine(DataFolder, LOG_FOLDER);

			ConfigFile = Path.Combine(DataFolder, CONFIG_FILENAME);

			// Defaults are set before loading, so a missing, empty or unreadable config file
			// leaves these in place.
			Options = new InternalOptions();

			LoadOptions();
		}

		public static string ConfigFile 
		{ 
			get;
			private set;
		}		

		public static string DataFolder 
		{
			get;
			private set;
		}

		public static string LogFolder { get; private set; }

		public static InternalOptions Options { get; private set; }

		public static bool TrialExpired { get; set; }

		public static void LoadOptions()
		{
			try
			{
				if (File.Exists(ConfigFile))
				{
					var options =
						GenericDataContractSerializer.Deserialize<InternalOptions>(ConfigFile);
					// Only the first stored entry is used; an empty list keeps the current
					// options.
					if (options.Count > 0)
					{
						Options = options[0];
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
			}		
		}

		public static void SaveOptions()
		{
			try
			{
				// Wrapping the single options object in a list matches the list shape that
				// LoadOptions reads back.
				var optionsList = new List<InternalOptions>();
				optionsList.Add(Options);

				GenericDataContractSerializer.Serialize(optionsList, ApplicationSettings.ConfigFile);
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);				
			}
		}

		[DataContract]
		public class InternalOptions
		{
			[DataMember]
			public string ControllerAddress
			{
				get { return controllerAddress; }
				set { controllerAddress = value; }
			}

			private string controllerAddress = string.Empty;
		}
	}
}
