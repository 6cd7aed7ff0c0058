/*
 * Reads enum values from JSON as names, as StringEnumConverter does, but does not let a bad value
 * stop deserialization: on any failure it looks for a member marked DefaultEnumMemberAttribute and
 * returns that instead.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.JsonConverters
{
    public class EnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch
            {
                // Any exception from the base reader, such as an unknown name, lands here.
                return TryGetDefaultEnumValue(objectType);
            }
        }

        private static Enum TryGetDefaultEnumValue(Type enumType)
        {
            try
            {
                Enum defaultValue = null;
                enumType = Nullable.GetUnderlyingType(enumType) ?? enumType;
                var info = enumType.GetTypeInfo();

                // If several members carry the attribute, the first in Enum.GetValues order wins
                // because of the break.
                foreach (Enum value in Enum.GetValues(enumType))
                {
                    var defaultAttribute = info.GetDeclaredField(value.ToString())
                        .CustomAttributes
                        .FirstOrDefault(x => x.AttributeType == typeof(DefaultEnumMemberAttribute));

                    if (defaultAttribute == null)
                        continue;

                    defaultValue = value;
                    break;
                }

                return defaultValue;
            }
            catch (Exception)
            {
                // Reached on a reflection failure, for example a type that is no enum; a type with
                // no marked member also ends with null above.
                return null;
            }
        }
    }
}
