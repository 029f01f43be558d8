// Stand-in for the navigation suite's application settings (Torrimex.Navsuite.Common): the product
// code and the settings the pane reads, taken from environment variables so that a start or a test
// can set them. README.md lists every setting with its default.
using System;

namespace Torrimex.Navsuite.Common
{
    public enum ProductCode
    {
        Navsuite,
        m90
    }

    public static class AppSettingsHelper
    {
        /// <summary>
        /// NAVSUITE_PRODUCT: the product the program runs as (Navsuite or m90).
        /// </summary>
        public static ProductCode Product
        {
            get { return (ProductCode)Enum.Parse(typeof(ProductCode), GetSetting("NAVSUITE_PRODUCT", "Navsuite"), true); }
        }

        /// <summary>
        /// NAVSUITE_AUTO_RECOVER: whether the pane steps the range up when the sounder reports a
        /// range it cannot serve.
        /// </summary>
        public static bool AutomaticallyAttemptRecoveryFromNoSounderData
        {
            get { return bool.Parse(GetSetting("NAVSUITE_AUTO_RECOVER", "true")); }
        }

        /// <summary>
        /// The value of an environment variable, or the default when it is unset or empty.
        /// </summary>
        public static string GetSetting(string prName, string prDefault)
        {
            string _value = Environment.GetEnvironmentVariable(prName);
            return string.IsNullOrEmpty(_value) ? prDefault : _value;
        }
    }
}
