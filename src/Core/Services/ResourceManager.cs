/*
 * Rebuilds the application's localized strings and launcher graphics and swaps them into
 * Application.Current.Resources. RefreshClientResources reads the preferred language from the user
 * settings, loads the matching string dictionary, adds two caption strings, HTML-decodes every
 * string and swaps the dictionary in. It then builds the button brushes, icon, banners, splash and
 * background into a second dictionary and swaps that in as well. Each swap replaces the earlier
 * dictionary that holds a marker key, so repeated refreshes do not stack dictionaries.
 */
namespace BRAVIFEN.BattleLab.Client.Core.Services;

using Configuration;
using Contracts;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Options;
using MVVM.Models;

public class ResourceManager : IResourceManager
{
    private readonly IOptions<ClientConfig> configurationOptions;
    private readonly IRegistryService registry;
    private readonly IUserSettingsProvider userSettingsProvider;

    public ResourceManager(IOptions<ClientConfig> configurationOptions, IRegistryService registry,
        IUserSettingsProvider userSettingsProvider)
    {
        this.configurationOptions = configurationOptions;
        this.registry = registry;
        this.userSettingsProvider = userSettingsProvider;
    }

    private ClientConfig Configuration => this.configurationOptions.Value;

    public void RefreshClientResources()
    {
        var settingsModel = this.userSettingsProvider.LoadOrCreateUserSettings();
        ResourceDictionary localizedResources = new ResourceDictionary
        {
            Source = new Uri($"pack://application:,,,/Resources/Localization/strings-{settingsModel.PreferredLanguage.ToLower()}.xaml", UriKind.RelativeOrAbsolute)
        };
        
        // Caption keys are looked up before the swap, so they resolve against resources already
        // merged into the application.
        localizedResources.Add("LAUNCHER.CAPTION", GetResource<string>(Configuration.CaptionResourceKey));
        localizedResources.Add("LAUNCHER.ERRORCAPTION", GetResource<string>(Configuration.ErrorCaptionResourceKey));

        // decode HTML codes such as &percnt; in launcher caption resource string
        foreach (object key in localizedResources.Keys)
        {
            // Only string values are decoded, e.g. "A&amp;B" becomes "A&B"; other resource objects
            // are left as they are.
            if (localizedResources[key] is string resourceText)
                localizedResources[key] = WebUtility.HtmlDecode(resourceText);
        }

        // The language XAML must define SPLASH.FADETEXT, because only that key marks this
        // dictionary for replacement on the next refresh.
        FindAndReplaceMergedDictionary("SPLASH.FADETEXT", localizedResources);
        // Marker for the graphics dictionary; it is added below, which lets the next refresh find
        // and replace this dictionary.
        string graphicsKey = "LAUNCHER.GRAPHICS.BACKGROUND";

        ResourceDictionary graphicsResources = new ResourceDictionary();
        // The button bitmap holds four states side by side, each a quarter of the width: normal at
        // x 0, hover at 0.25, pressed at 0.5 and disabled at 0.75.
        graphicsResources.Add("LAUNCHER.BUTTONSTATE.NORMAL", CreateImageBrushWithViewbox(Configuration.ButtonBitmapName, 0.0, 0.0, 0.25, 1.0));
        graphicsResources.Add("LAUNCHER.BUTTONSTATE.HOVER", CreateImageBrushWithViewbox(Configuration.ButtonBitmapName, 0.25, 0.0, 0.25, 1.0));
        graphicsResources.Add("LAUNCHER.BUTTONSTATE.PRESSED", CreateImageBrushWithViewbox(Configuration.ButtonBitmapName, 0.5, 0.0, 0.25, 1.0));
        graphicsResources.Add("LAUNCHER.BUTTONSTATE.DISABLED", CreateImageBrushWithViewbox(Configuration.ButtonBitmapName, 0.75, 0.0, 0.25, 1.0));
        // ShortName "ABC" gives Icon_abc.ico from the packed Resources/Graphics folder; the
        // banners, splash and background come from files under the install path.
        graphicsResources.Add("LAUNCHER.GRAPHICS.ICON", CreateBitmap($"Icon_{Configuration.ShortName.ToLower()}.ico"));
        graphicsResources.Add("LAUNCHER.GRAPHICS.BANNER480", CreateBitmapFromLocalizedResource("480banner.bmp", registry.InstallPath, settingsModel.PreferredLanguage.ToLower()));
        graphicsResources.Add("LAUNCHER.GRAPHICS.BANNER640", CreateBitmapFromLocalizedResource("640banner.bmp", registry.InstallPath, settingsModel.PreferredLanguage.ToLower()));
        graphicsResources.Add("LAUNCHER.GRAPHICS.SPLASH", CreateImageBrushFromLocalizedResource("splash.bmp", registry.InstallPath, settingsModel.PreferredLanguage.ToLower()));
        graphicsResources.Add("LAUNCHER.GRAPHICS.BACKGROUND", CreateImageBrushFromLocalizedResource("cnc.bmp", registry.InstallPath, settingsModel.PreferredLanguage.ToLower()));

        FindAndReplaceMergedDictionary(graphicsKey, graphicsResources);
    }
    
    /// <summary>
    /// FindResource throws when the key is absent, and the cast throws when the value is not a T.
    /// </summary>
    private static T GetResource<T>(string resourceKey)
    {
        object resource = Application.Current.FindResource(resourceKey);
        return (T)resource;
    }

    /// <summary>
    /// BeginInit and EndInit bracket the UriSource assignment; the path must be absolute for new
    /// Uri to accept it.
    /// </summary>
    private static BitmapImage CreateBitmapFromLocalizedResource(string baseFilename, string installPath, string localization)
    {
        BitmapImage result = new BitmapImage();
        result.BeginInit();
        result.UriSource = new Uri(GetLocalizedPath(baseFilename, installPath, localization));
        result.EndInit();
        return result;
    }
    
    private static BitmapImage CreateBitmap(string iconName)
    {
        BitmapImage iconResource = new BitmapImage();
        iconResource.BeginInit();
        iconResource.UriSource = new Uri($"pack://application:,,,/Resources/Graphics/{iconName}");
        iconResource.EndInit();

        return iconResource;
    }
    
    private static ImageBrush CreateImageBrushFromLocalizedResource(string baseFilename, string installPath, string localization)
    {
        ImageBrush result = new ImageBrush
        {
            ImageSource = CreateBitmapFromLocalizedResource(baseFilename, installPath, localization),
            Stretch = Stretch.Fill
        };

        return result;
    }

    private static ImageBrush CreateImageBrushWithViewbox(string graphicResourceName, double x, double y, double width, double height)
    {
        ImageBrush result = new ImageBrush
        {
            ImageSource = new BitmapImage(new Uri($"pack://application:,,,/Resources/Graphics/{graphicResourceName}")),
            Viewbox = new Rect(x, y, width, height),
            ViewboxUnits = BrushMappingMode.RelativeToBoundingBox
        };

        return result;
    }

    /// <summary>
    /// Example: localization "de" and "splash.bmp" pick &lt;install&gt;\Launcher\de_splash.bmp when
    /// it exists, else &lt;install&gt;\Launcher\splash.bmp; the whole chosen path is then
    /// lower-cased.
    /// </summary>
    private static string GetLocalizedPath(string baseFilename, string installPath, string localization)
    {
        var basePath = Path.Combine(installPath, "Launcher");
        var localizedPath = Path.Combine(basePath, $"{localization}_{baseFilename}");
        var resultFileName = File.Exists(localizedPath) ? localizedPath : Path.Combine(basePath, baseFilename);
        resultFileName = resultFileName.ToLower();

        return resultFileName;
    }
    
    /// <summary>
    /// Only the first dictionary containing the key is removed; the new one is appended, and later
    /// merged dictionaries win on duplicate keys.
    /// </summary>
    private static void FindAndReplaceMergedDictionary(string uniqueKey, ResourceDictionary newResource)
    {
        var oldResource = Application.Current.Resources.MergedDictionaries.FirstOrDefault(m => m.Contains(uniqueKey));
        if (oldResource != null)
        {
            Application.Current.Resources.MergedDictionaries.Remove(oldResource);
        }
        Application.Current.Resources.MergedDictionaries.Add(newResource);
    }
}
