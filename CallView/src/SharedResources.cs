using System;
using System.Windows;

namespace CallView
{
    /// <summary>
    /// Styles kept in this assembly's own resource dictionaries.
    /// </summary>
    public static class SharedResources
    {
        private static Style callButtonStyle;

        /// <summary>
        /// Style of the three call buttons of a row.
        /// </summary>
        public static Style style
        {
            get
            {
                if (callButtonStyle == null)
                    callButtonStyle = (Style)GetResourceDictionaryExt("ResourceDictionary1", "/Resources")["ButtonStyle1"];
                return callButtonStyle;
            }
        }

        /// <summary>
        /// Loads "folder/dictionaryName.xaml" of the CallView assembly, e.g. ("FBSDictionary", "/SharedResx").
        /// </summary>
        public static ResourceDictionary GetResourceDictionaryExt(string dictionaryName, string folder)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("pack://application:,,,/CallView;component" + folder + "/" + dictionaryName + ".xaml", UriKind.Absolute);
            return dictionary;
        }
    }
}
