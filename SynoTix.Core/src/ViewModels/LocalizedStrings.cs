/*
 * Looks up UI strings in the assembly's embedded resources, preferring a set named after the
 * current UI language and otherwise using the default set. The resource manager is built once,
 * lazily, and shared statically. The indexer returns the key itself when no string exists, and
 * appends a demo marker to the application title.
 */
using System.Reflection;
using System;
using System.Globalization;
using System.Resources;


namespace SynoTix.Core.ViewModels
{

    public class LocalizedStrings
    {
        private const string ResourceName = "SynoTix.Core.Resources.Resources";

        #region Helpers

        private const String ResourceFmt = "{0}_{1}";
        private const string ApplicationTitleKey = "ApplicationTitle";

        private static ResourceManager _resManager;

        private static ResourceManager ResManager {
            get {
                if (_resManager == null)
                {
                    // Looks first for a language-specific resource set, for example
                    // "SynoTix.Core.Resources.Resources_de".
                    var strLookupResName = string.Format(ResourceFmt, ResourceName, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

                    var currentAssembly = typeof(LocalizedStrings).GetTypeInfo().Assembly;

                    _resManager = new ResourceManager(strLookupResName, currentAssembly);
                    // Probes with a known key, because a missing language-specific set throws
                    // MissingManifestResourceException, which switches to the default resource
                    // set.
                    try { _resManager.GetString(ApplicationTitleKey); }
                    catch (MissingManifestResourceException) {
                        _resManager = new ResourceManager(ResourceName, currentAssembly);
                    }
                }

            return _resManager;
            }
           
        }
      
        public string this[string key] {
            get {
                string str = ResManager.GetString(key) ?? key;
                if (string.Equals(key, ApplicationTitleKey)) {
                    str += "[DEMO]";
                }

                return str;
            }
        }
      
        #endregion
        /// <summary>
        /// A format that places its single argument unchanged.
        /// </summary>
        public string LatLongFmt {
            get { return "{0}"; }
        }


    }
}
