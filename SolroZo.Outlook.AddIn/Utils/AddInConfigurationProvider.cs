/*
 * Loads a fixed-name .config file from the folder holding this add-in's assembly and serves its
 * appSettings values by key. The file is opened once in the constructor. It throws
 * ConfigurationErrorsException when the assembly location, its folder or the file itself cannot be
 * found, so a constructed instance always holds a loaded configuration.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using SolroZo.Common.Abstractions;

namespace SolroZo.Outlook.AddIn.Utils
{
    public class AddInConfigurationProvider : IConfigurationProvider
    {
        const String configFileName = "SolroZo.Outlook.config";
        readonly Configuration _configuration;

        public AddInConfigurationProvider(IDirectory directory)
        {
            var path = getFullAddInFolderPath(directory);
            FilePath = Path.Combine(path, configFileName);
            _configuration = loadConfiguration(FilePath);
        }

        static Assembly currentAssembly()
        {
            return typeof (AddInConfigurationProvider).Assembly;
        }

        static String getFullAddInFolderPath(IDirectory directory)
        {
            var assemblyPath = currentAssembly().Location;
            if (string.IsNullOrEmpty(assemblyPath))
            {
                throw new ConfigurationErrorsException(
                    "Error determining the configuration file location - assembly location unknown");
            }

            var parentFolder = directory.GetParent(assemblyPath);
            if (parentFolder == null)
            {
                throw new ConfigurationErrorsException(
                    $"Error determining the configuration file location - could not determine folder containing the `{assemblyPath}` assembly");
            }
            return parentFolder.FullName;
        }

        static Configuration loadConfiguration(string configPath)
        {
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap { ExeConfigFilename = configPath };
            // ConfigurationUserLevel.None reads only the mapped file, with no per-user levels. A
            // missing file still yields an object, so HasFile is what detects it.
            var config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

            if (!config.HasFile)
                throw new ConfigurationErrorsException($"Configuration file `{configPath}` is missing");

            return config;
        }

        /// <summary>
        /// An absent key yields null rather than throwing, because of the null-conditional access.
        /// </summary>
        public string this[string key] 
            => _configuration.AppSettings.Settings[key]?.Value;

        public string FilePath { get; private set; }
    }
}
