/*
 * Adds a JSON resource embedded in the executing assembly as a configuration source, and throws
 * FileNotFoundException when no resource name matches.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Extensions;

using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

public static class ConfigurationBuilderExtensions
{
    public static IConfigurationBuilder AddJsonFileEmbedded(
        this IConfigurationBuilder builder,
        string resourceFileName)
    {
        var jsonStream = GetEmbeddedJsonStream(resourceFileName);
        if (jsonStream == null)
        {
            throw new FileNotFoundException(
                $"Embedded resource '{resourceFileName}' not found."
            );
        }

        return builder.AddJsonStream(jsonStream);
    }

    private static Stream? GetEmbeddedJsonStream(string resourceFileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceNames = assembly.GetManifestResourceNames();
        // Manifest names carry a namespace prefix, so the match is a case-insensitive suffix test,
        // e.g. "settings.json" finds "App.Config.settings.json"; when several names match, the
        // first one listed wins.
        var resource = resourceNames
            .FirstOrDefault(name => name.EndsWith(resourceFileName, StringComparison.OrdinalIgnoreCase));

        return resource is not null
            ? assembly.GetManifestResourceStream(resource)
            : null;
    }
}
