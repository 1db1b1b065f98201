/*
 * XAML markup extension that returns a translated string for Key, with Postfix appended and
 * optional upper-casing. Properties come from constructor arguments or attribute syntax, and the
 * lookup runs each time WPF calls ProvideValue.
 */
using Ac.Mui;
using System;
using System.Windows.Markup;

namespace Valdanix.DrareVan.Mui
{
    public class TranslateExtension : MarkupExtension
    {
        private string _key;
        private string _defaultValue;

        [ConstructorArgument("defaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Starts empty, so concatenation adds nothing when Postfix is unset.
        /// </summary>
        private string _postfix = "";

        public TranslateExtension()
        {
        }

        public TranslateExtension(string key, string defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [ConstructorArgument("postfix")]
        public string Postfix
        {
            get { return _postfix; }
            set { _postfix = value; }
        }

        public bool ToUpper { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null default selects the key-only lookup. The postfix is appended after
            // translation, e.g. "Save" with postfix ":" gives "Save:".
            string translatedText = _defaultValue != null ? Localization.GetString(_key, _defaultValue) + _postfix : Localization.GetString(_key) + _postfix;
            if (ToUpper)
            {
                // Uses current-culture casing and also upper-cases the postfix.
                translatedText = translatedText.ToUpper();
            }
            return translatedText;
        }
    }
}
