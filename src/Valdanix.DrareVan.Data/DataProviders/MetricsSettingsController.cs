namespace Valdanix.DrareVan.Data.DataProviders;

using Valdanix.DrareVan.Repositories;
using MsiAppInstaller.Models;
using System;

public class MetricsSettingsController
{
    private static IRepository<MetricsCollectionConfiguration> _repository;
    private static MetricsCollectionConfiguration _metricsConfig;

    static MetricsSettingsController()
    {
        _repository = MetricsSettingsRepositoryProvider.ConstructRepository();
        _metricsConfig = new MetricsCollectionConfiguration();
    }

    public static void InitSettings()
    {
        try
        {
            if (!System.IO.File.Exists(MetricsSettingsRepositoryProvider.UserConfigFullPath))
            {
                // take default XML settings with license agreement from folder with executing assembly

                var defaultSettingsFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), MetricsCollectionConfiguration.FileName);

                _metricsConfig =
                    Valdanix.DockUtilities.XmlSerializerUtils.DeserializeXmlFromPath(typeof(MetricsCollectionConfiguration),
                        defaultSettingsFile) as MetricsCollectionConfiguration ??
                    new MetricsCollectionConfiguration();

                // store default settings in the user config file
                _repository.Save(_metricsConfig);
            }
            else
            {
                _metricsConfig = _repository.Load() ?? new MetricsCollectionConfiguration();
            }

            ReadCurrentAgreementVersionFromHeader();
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// From server header tries to read current agreement version. If returned, updates config <see cref="MetricsCollectionConfiguration.CurrentVersion"/>
    /// </summary>
    static void ReadCurrentAgreementVersionFromHeader()
    {
        try
        {
            using var httpClient = new System.Net.Http.HttpClient();
            var response = httpClient.GetAsync(Themes.AppStoreSourceConstants.GetLicenseAgreementUrl()).Result;

            if (response.IsSuccessStatusCode &&
                response.Headers.TryGetValues("X-Agreement-Version", out var versionToken) &&
                int.TryParse(System.Linq.Enumerable.FirstOrDefault(versionToken), out var version))
            {
                MetricsCollectionConfiguration.CurrentVersion = version;
            }
        }
        catch
        {
            // ignore;
        }
    }

    /// <summary>
    /// Determines whether metrics (such as Logging or telemetry can be used)
    /// </summary>
    public static bool CanUseMetrics()
    {
        try
        {
            return _metricsConfig.AllowMetrics;
        }
        catch
        {
            //  ignore
        }

        return false;
    }


    public static bool AgreementShouldBeShown()
    {
        return !UseMetricsWasSetByUser() ||
               _metricsConfig.AgreementVersion != MetricsCollectionConfiguration.CurrentVersion;
    }

    /// <summary>
    /// Returns true if flag was set either during install process. Or in Dock
    /// </summary>
    static bool UseMetricsWasSetByUser()
    {
        try
        {
            return _metricsConfig.WasSetDuringInstall || _metricsConfig.WasSetByDock;
        }
        catch
        {
            //  ignore
        }

        return false;
    }

    public static void SetWasSetByDock(bool allowMetrics = true)
    {
        try
        {
            _metricsConfig.AllowMetrics = allowMetrics;
            _metricsConfig.WasSetByDock = true;
            _metricsConfig.AgreementVersion = MetricsCollectionConfiguration.CurrentVersion;

            _repository.Save(_metricsConfig);
        }
        catch
        {
            //ignore
        }
    }
}
