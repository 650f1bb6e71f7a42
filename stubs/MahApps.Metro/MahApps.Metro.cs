// Stands in for MahApps.Metro, which the NuGet registry here does not serve:
// only the window, accents, themes and ThemeManager calls that ValraLor makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro
{
    public class Accent
    {
        public Accent(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    public class AppTheme
    {
        public AppTheme(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, Accent> Accents = new Dictionary<string, Accent>();
        private static readonly Dictionary<string, AppTheme> AppThemes = new Dictionary<string, AppTheme>();

        /// <summary>
        /// Gets the accent of a named colour, such as "Blue"; the same accent each time for the same name.
        /// </summary>
        public static Accent GetAccent(string accentName)
        {
            if (!Accents.TryGetValue(accentName, out var accent))
            {
                var color = (Color)ColorConverter.ConvertFromString(accentName);
                accent = new Accent(accentName, new ResourceDictionary { ["AccentBrush"] = new SolidColorBrush(color) });
                Accents[accentName] = accent;
            }
            return accent;
        }

        /// <summary>
        /// Gets "BaseDark" (dark background, light foreground) or "BaseLight" (the reverse); null for any other name.
        /// </summary>
        public static AppTheme GetAppTheme(string appThemeName)
        {
            if (!AppThemes.TryGetValue(appThemeName, out var appTheme))
            {
                if (appThemeName != "BaseDark" && appThemeName != "BaseLight")
                {
                    return null;
                }
                var dark = appThemeName == "BaseDark";
                appTheme = new AppTheme(appThemeName, new ResourceDictionary
                {
                    ["ThemeBackgroundBrush"] = dark ? Brushes.Black : Brushes.White,
                    ["ThemeForegroundBrush"] = dark ? Brushes.White : Brushes.Black
                });
                AppThemes[appThemeName] = appTheme;
            }
            return appTheme;
        }

        /// <summary>
        /// The theme and accent whose dictionaries are merged into the application's resources now, null where none is.
        /// </summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            var merged = app.Resources.MergedDictionaries;
            return Tuple.Create(AppThemes.Values.FirstOrDefault(t => merged.Contains(t.Resources)),
                                Accents.Values.FirstOrDefault(a => merged.Contains(a.Resources)));
        }

        /// <summary>
        /// Replaces the application's current accent and theme with the given ones.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var current = DetectAppStyle(app);
            var merged = app.Resources.MergedDictionaries;
            if (current.Item1 != null)
            {
                merged.Remove(current.Item1.Resources);
            }
            if (current.Item2 != null)
            {
                merged.Remove(current.Item2.Resources);
            }
            merged.Add(newAccent.Resources);
            merged.Add(newTheme.Resources);
        }
    }
}

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window that takes its colours from the application's current theme and accent, and follows their changes.
    /// </summary>
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, "ThemeBackgroundBrush");
            SetResourceReference(ForegroundProperty, "ThemeForegroundBrush");
            SetResourceReference(BorderBrushProperty, "AccentBrush");
            BorderThickness = new Thickness(1);
        }
    }
}
