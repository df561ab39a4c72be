namespace Resources
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Microsoft.Xbox;
    using Microsoft.Xbox.Controls;

    /// <summary>
    /// A supported language to be included when building localized packages.
    /// </summary>
    public class SupportedLang
    {
        /// <summary>
        /// Gets or sets an SAP culture name to use as the resource file
        /// suffix, used for example in the path GAME:\\Strings.{CultureName}.
        /// </summary>
        public string CultureName { get; set; }

        /// <summary>
        /// Gets or sets a value representing an Xbox locale to include.
        ///
        /// Supported locales:
        /// <list type="bullet">
        /// <item><description>0x0009 English United Kingdom</description></item>
        /// <item><description>0x0011 Japanese</description></item>
        /// <item><description>0x001F Canada French</description></item>
        /// <item><description>0x0022 German</description></item>
        /// <item><description>0x0023 American Spanish</description></item>
        /// <item><description>0x0024 American English</description></item>
        /// <item><description>0x002D Latin American Portuguese</description></item>
        /// </list>
        /// </summary>
        public uint XboxLocale { get; set; }

        /// <summary>
        /// Gets or sets a value representing an Xbox language to include.
        ///
        /// Supported languages:
        /// <list type="bullet">
        /// <item><description>0x01 English</description></item>
        /// <item><description>0x02 Japanese</description></item>
        /// <item><description>0x03 German</description></item>
        /// <item><description>0x04 French</description></item>
        /// <item><description>0x05 Spanish</description></item>
        /// <item><description>0x06 Italian</description></item>
        /// <item><description>0x08 Portuguese</description></item>
        /// </list>
        /// </summary>
        public uint XboxLanguage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether any Xbox locale for the
        /// specified XboxLanguage is to be included.
        /// </summary>
        public bool AnyLocale { get; set; }
    }

    /// <summary>
    /// String resource access class.
    /// Hides language/culture details and allows requesting resource
    /// strings by key in a simple way.
    ///
    /// When building for retail, the languages you are supporting must be
    /// added to the _supportedLangs field.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Default resource culture name.
        /// </summary>
        private const string DefaultCultureName = "en";

        /// <summary>
        /// Base resource file name.
        /// </summary>
        private const string ResourceBaseName = "Strings";

        /// <summary>
        /// Path to resource file directory.
        /// Single backslashes are escaped in the string below.
        /// </summary>
        private const string ResourceDir = "GAME:\\";

        /// <summary>
        /// List of supported Xbox locales and languages.
        /// </summary>
        private static List<SupportedLang> _supportedLangs = new List<SupportedLang>
        {
            new SupportedLang()
            {
                // The default entry must keep the default culture name so that a console set to
                // English with the USA locale reads the same files as the fallback path.
                CultureName = DefaultCultureName,
                XboxLanguage = 1, // 1 = English
                XboxLocale = 36, // 36 = USA English
            }
        };

        /// <summary>
        /// The supported language to use is found at startup using the
        /// current Xbox language and locale.
        ///
        /// _supportedLang is null if it could not be found.
        /// </summary>
        private static SupportedLang _supportedLang = null;

        /// <summary>
        /// Value indicating whether the current runtime environment is Xbox.
        ///
        /// When running in the designers or the web browser host it is false.
        /// </summary>
        private static readonly bool IsXboxEnvironment;

        /// <summary>
        /// Cache to keep CultureInfos based on resource paths per culture.
        /// This avoids having to do IO on the device every time.
        /// </summary>
        private static readonly Dictionary<string, CultureInfo> CultureInfosCache = new Dictionary<string, CultureInfo>();

        /// <summary>
        /// ResourceManager instance to access string resources.
        /// </summary>
        private static ResourceManager resourcesManager = null;

        /// <summary>
        /// Attached property holding the localization key of a template element.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
            "Key",
            typeof(string),
            typeof(Localization),
            new PropertyMetadata(new PropertyChangedCallback(OnKeyChanged)));

        /// <summary>
        /// Initializes the <see cref="Localization"/> class.
        /// Determines whether we are in xbox environment (as opposed to blend
        /// host or web browser, in which case resources are accessed via
        /// .NET resx files instead of the Xbox API for resource access).
        /// Finds the current supported language to use (if any) and stores
        /// it in a field.
        /// </summary>
        static Localization()
        {
            // Design tools and pages served over http have no console resource files, so they read
            // the embedded resx strings instead. The host source is only checked when not in a
            // design tool.
            if (DesignerProperties.IsInDesignTool || (Application.Current.Host.Source).ToString().StartsWith("http://"))
            {
                IsXboxEnvironment = false;
            }
            else
            {
                IsXboxEnvironment = true;
            }

            // The language and locale are read once, here. A later change in console settings is
            // not picked up until the app restarts.
            uint currentLanguage = RuntimeHelpers.GetLanguage();
            uint currentLocale = RuntimeHelpers.GetLocale();
            // The first entry whose language matches and whose locale either matches or is ignored
            // through AnyLocale wins, so more specific entries must come before broader ones for
            // the same language.
            foreach (SupportedLang supportedLang in _supportedLangs)
            {
                if (supportedLang.XboxLanguage == currentLanguage &&
                    (supportedLang.AnyLocale || supportedLang.XboxLocale == currentLocale))
                {
                    // When nothing matches, _supportedLang stays null; lookups then use the
                    // default culture and IsCultureSupported reports false.
                    _supportedLang = supportedLang;
                    break;
                }
            }
        }

        /// <summary>
        /// Set the localization key and perform translation.
        /// </summary>
        /// <param name="o">The template element.</param>
        /// <param name="value">The localization key to translate.</param>
        public static void SetKey(DependencyObject o, string value)
        {
            o.SetValue(Localization.KeyProperty, value);
        }

        /// <summary>
        /// Gets the localization key from a template element.
        /// </summary>
        /// <param name="o">The template element.</param>
        /// <returns>The localization key from the template element.</returns>
        public static string GetKey(DependencyObject o)
        {
            return (string)o.GetValue(Localization.KeyProperty);
        }

        /// <summary>
        /// Internal handler responding to the Key property being set.
        /// </summary>
        /// <param name="d">The DependencyObject Key was set on.</param>
        /// <param name="e">The EventArgs.</param>
        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null key is passed straight on to GetString, which ends up showing the "not found"
            // text for it.
            string resourceKey = (string)e.NewValue;

            // Tack on an if statement per the UI designer's you plan to support
            if (d is TextBlock)
            {
                var textBlock = (TextBlock)d;
                textBlock.Text = Localization.GetString(resourceKey);
            }
            else if (d is PivotItem)
            {
                var pivotItem = (PivotItem)d;
                pivotItem.Header = Localization.GetString(resourceKey);
            }
            else if (d is TextBox)
            {
                var textBox = (TextBox)d;
                textBox.Text = Localization.GetString(resourceKey);
            }
            else if (d is ContentControl)
            {
                // designers can't find these two classes in the app dll for some reason so using reflection
                if (DesignerProperties.IsInDesignTool && d.GetType().Name == "PivotItem")
                {
                    PropertyInfo propertyInfo = d.GetType().GetProperty("Header");
                    propertyInfo.SetValue(d, Localization.GetString(resourceKey), new object[] { });
                }
                else
                {
                    var contentControl = (ContentControl)d;
                    contentControl.Content = Localization.GetString(resourceKey);
                }
            }
            else if (d is ContentPresenter)
            {
                var contentPresenter = (ContentPresenter)d;
                contentPresenter.Content = Localization.GetString(resourceKey);
            }
            else if (d is Run)
            {
                var run = (Run)d;
                run.Text = Localization.GetString(resourceKey);
            }
            else if (d is Rune)
            {
                var rune = (Rune)d;
                rune.EmptyTextString = Localization.GetString(resourceKey);
            }
            else
            {
                // Any element type not handled above fails loudly, so a Key set on a new kind of
                // element shows up as soon as it is loaded instead of staying blank.
                throw new NotSupportedException("When setting the attached dependency property Localization.Key please make sure to add support for type " + d.GetType().Name);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the host environment supports the
        /// current Xbox language and locale.
        /// </summary>
        public static bool IsCultureSupported
        {
            get
            {
                return _supportedLang != null;
            }
        }

        /// <summary>
        /// Gets a localized string resource by key.
        /// </summary>
        /// <param name="resourceKey">Resource key.</param>
        /// <returns>Localized string resource.</returns>
        public static string GetString(string resourceKey)
        {
            if (!IsXboxEnvironment)
            {
                return GetResourceFromFileForBlend(resourceKey);
            }

            string cultureName = GetSupportedCultureName();

            string resource = GetResourceFromFile(resourceKey, cultureName);

            // Try to use the default culture name instead
            if (resource == null && cultureName != DefaultCultureName)
            {
                resource = GetResourceFromFile(resourceKey, DefaultCultureName);
            }

            // None found, just append resource key
            if (resource == null)
            {
                resource = string.Format(CultureInfo.InvariantCulture, "{0} resource key not found", resourceKey);
            }

            // The result is never null: a missing key yields the key followed by "resource key not
            // found", so callers can display it as is.
            return resource;
        }

        private static string GetResourceFromFileForBlend(string resourceKey)
        {
            try
            {
                // A new manager is built on every designer lookup. Any exception, including a
                // missing embedded resource, becomes the "Blend resource key not found" text.
                ResourceManager rm = new ResourceManager(
                    "Microsoft.Xbox.Samples.Video.Common.Resources.BlendStrings",
                    Assembly.GetExecutingAssembly());
                // Designer lookups use the thread's UI culture, not the console language, so
                // design-time text follows the culture of the design tool.
                return rm.GetString(resourceKey, Thread.CurrentThread.CurrentUICulture);
            }
            catch (Exception)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} Blend resource key not found", resourceKey);
            }
        }

        /// <summary>
        /// Tries to get a string resource from file based on its key and the
        /// specified culture name.
        /// </summary>
        /// <remarks>
        /// This method opens files at runtime. In the Shell this could be
        /// changed to consume a watched cache file instead.
        /// </remarks>
        /// <returns>
        /// String resource from file, or null if not found.
        /// </returns>
        private static string GetResourceFromFile(string resourceKey, string cultureName)
        {
            try
            {
                // The file-based manager is created lazily on first lookup and then reused for
                // every culture; the per-culture difference comes only from the CultureInfo passed
                // to GetString.
                if (resourcesManager == null)
                {
                    resourcesManager = RuntimeHelpers.CreateFileBasedResourceManager(ResourceBaseName, ResourceDir, null);
                }

                CultureInfo cultureInfo;
                // Culture objects are cached by name so the device only builds each one once. If
                // creation throws, nothing is added and the next call tries again.
                if (!CultureInfosCache.TryGetValue(cultureName, out cultureInfo))
                {
                    cultureInfo = RuntimeHelpers.CreateCustomCultureInfoForResources(cultureName);
                    CultureInfosCache.Add(cultureName, cultureInfo);
                }

                return resourcesManager.GetString(resourceKey, cultureInfo);
            }
            catch (Exception)
            {
                // Any failure, including a missing file, an unknown culture or a missing key,
                // becomes null so GetString can move on to the default culture and then to the
                // "not found" text.
                return null;
            }
        }

        /// <summary>
        /// Returns a formatted string with localization based on
        /// multiple arguments.  The culture used is always
        /// CultureInfo.InvariantCulture.
        /// </summary>
        /// <param name="resourceKey">Resource key.</param>
        /// <param name="args">An object array that contains zero or
        /// more objects to format. Must not be null.</param>
        /// <returns>Culture specific format string.</returns>
        public static string Format(string resourceKey, params object[] args)
        {
            string formatString;
            if (IsXboxEnvironment)
            {
                formatString = GetString(resourceKey);
            }
            else
            {
                // The placeholder string is built from the argument count, so formatting never
                // fails and the output is simply the arguments joined in order, e.g. three args
                // give "{0}{1}{2}".
                formatString = GetFormatForUnitTestEnvironment(args.Length);
            }

            // The localized format string provides the layout, and the invariant culture formats
            // the numbers inside it, so digits and separators come from the pattern rather than
            // from the culture.
            return string.Format(CultureInfo.InvariantCulture, formatString, args);
        }

        /// <summary>
        /// Returns a formatted string with localized number.
        /// The culture used is always CultureInfo.InvariantCulture.
        /// </summary>
        /// <param name="valueToFormat">Integer to format.</param>
        /// <returns>Culture specific format string.</returns>
        public static string Format(int valueToFormat)
        {
            // Outside the console the pattern "{0:0}" prints the integer with no grouping, e.g.
            // 12345 gives "12345".
            string formatString = IsXboxEnvironment ? GetString("FormatIntegerPattern") : "{0:0}";
            return string.Format(CultureInfo.InvariantCulture, formatString, valueToFormat);
        }

        /// <summary>
        /// Returns a formatted string with localized number.
        /// The culture used is always CultureInfo.InvariantCulture.
        /// </summary>
        /// <param name="valueToFormat">Decimal to format.</param>
        /// <param name="isCurrency">When true, results will be localized
        /// decimal currency format.</param>
        /// <returns>Culture specific format string.</returns>
        public static string Format(decimal valueToFormat, bool isCurrency)
        {
            string resourceKey = isCurrency ? "FormatDecimalCurrencyPattern" : "FormatDecimalPattern";
            // Outside the console, decimals and currency both use "{0:0}", which rounds to a whole
            // number with no symbol, e.g. 12.50 gives "12" and 12.51 gives "13".
            string formatString = IsXboxEnvironment ? GetString(resourceKey) : "{0:0}";
            return string.Format(CultureInfo.InvariantCulture, formatString, valueToFormat);
        }

        /// <summary>
        /// Returns a formatted string with localized date. The culture used
        /// is always CultureInfo.InvariantCulture.
        /// </summary>
        /// <param name="valueToFormat">DateTime format.</param>
        /// <returns>Culture specific formatted string.</returns>
        public static string Format(DateTime valueToFormat)
        {
            // Outside the console an empty format string is used, which gives the general date and
            // time pattern of the invariant culture.
            string formatString = IsXboxEnvironment ? GetString("FormatDateTimePattern") : string.Empty;
            return valueToFormat.ToString(formatString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets a format string to be used in unit test environment.
        /// It is expected to have same number of placeholders with
        /// specified <paramref name="placeholderCount"/>.
        /// </summary>
        /// <param name="placeholderCount">Placeholder total count.</param>
        /// <returns>A format string to be used in unit test environment.</returns>
        private static string GetFormatForUnitTestEnvironment(int placeholderCount)
        {
            string formatString = string.Empty;
            for (int i = 0; i < placeholderCount; i++)
            {
                formatString += "{" + i + "}";
            }

            return formatString;
        }

        /// <summary>
        /// Check whether or not locale is US.
        /// </summary>
        public static bool IsLocaleUs
        {
            get
            {
                // Unlike IsCultureSupported, this reads the locale again on every call. The value
                // 36 is the same one used for the default entry in the supported list.
                return RuntimeHelpers.GetLocale() == 36;
            }
        }

        /// <summary>
        /// Gets the console's current language setting, for example 1 for English.
        /// </summary>
        public static int GetConsoleLanguage()
        {
            return (int)RuntimeHelpers.GetLanguage();
        }

        /// <summary>
        /// Helper method to get the SAP culture name to use for
        /// retrieving resources based on the supported languages list.
        /// </summary>
        /// <returns>SAP culture name to use.</returns>
        private static string GetSupportedCultureName()
        {
            // This falls back to the default culture when the console language found at startup is
            // not in the supported list.
            string cultureName = DefaultCultureName;
            if (_supportedLang != null)
            {
                cultureName = _supportedLang.CultureName;
            }

            return cultureName;
        }
    }
}
