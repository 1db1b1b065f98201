/*
 * A XAML markup extension that turns an enum type into an array of value and display-text pairs
 * sorted by the text, for binding item lists. Each text comes from the first MsiAppInstaller
 * LocalizedAttribute on the enum field and is translated through MuiHelper. The value's name is
 * used when there is no attribute or its description is empty. The enum type is set once in the
 * constructor; the setter checks the underlying type when given a Nullable enum.
 */
using Ac.Mui;
using Valdanix.DrareVan.Mui;
using System;
using System.Linq;
using System.Windows.Markup;

namespace Valdanix.DrareVan.Activation.View.Converters
{
    public class MultilangEnumerationExtensionOrdered : MarkupExtension
    {
        /// <summary>
        /// One list item: Value holds the boxed enum value and Description holds the text shown for
        /// it.
        /// </summary>
        public class EnumerationMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }

        private Type _enumType;

        /// <summary>
        /// Every value of this setting takes the same path, because default shares the
        /// AcMsiAppInstaller case.
        /// </summary>
        public LocalizedAttributeType LocalizedAttribute { get; set; }

        public MultilangEnumerationExtensionOrdered(Type enumType)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }
            EnumType = enumType;
        }

        public Type EnumType
        {
            get
            {
                return _enumType;
            }
            private set
            {
                if (_enumType == value)
                {
                    return;
                }
                // Nullable<T> is unwrapped only for the enum check; the original type is what gets
                // stored.
                var enumType = Nullable.GetUnderlyingType(value) ?? value;
                if (enumType.IsEnum == false)
                {
                    throw new ArgumentException("Type must be an Enum.");
                }
                _enumType = value;
            }
        }
        public string GetMultilanguageString(object enumValue)
        {
            if (enumValue != null)
            {
                // The field is looked up by the value's name, so a value with no matching field,
                // such as a combined flags value like "A, B", gets an empty string.
                var member = enumValue.GetType().GetField(enumValue.ToString());
                if (member != null)
                {
                    switch (LocalizedAttribute)
                    {
                        case LocalizedAttributeType.AcMsiAppInstaller:
                        default:
                            {
                                var attributes = (MsiAppInstaller.LocalizedAttribute[])member.GetCustomAttributes(
                                    typeof(MsiAppInstaller.LocalizedAttribute),
                                    false);
                                // Only the first attribute counts: an empty Description falls back
                                // to the raw name, otherwise Key is translated with Description as
                                // the fallback text.
                                if (attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].Description))
                                    return enumValue.ToString();
                                else
                                    return MuiHelper.TranslateText(attributes[0].Key, attributes[0].Description);
                            }
                    }
                }
            }
            return string.Empty;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // serviceProvider is not used. OrderBy is stable, so items with equal descriptions
            // keep the order of Enum.GetValues, which is by underlying value.
            return (from object enumValue in Enum.GetValues(EnumType)
                    select new EnumerationMember
                    {
                        Value = enumValue,
                        Description = GetMultilanguageString(enumValue),
                    }).OrderBy(x => x.Description).ToArray();
        }
    }
}
