/*
 * Carries a tag value across the service as a string plus a TagType. The constructors turn dates
 * and numbers into invariant-culture text, and GetValue turns DateTime text back into a DateTime.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Chameleon.API
{
    [DataContract]
    public enum TagType
    {
        [EnumMember]
        Text,
        [EnumMember]
        DateTime,
        [EnumMember]
        Graphic,
        [EnumMember]
        Material,
        [EnumMember]
        ResourceTag
    }

    [DataContract]
    public class TagData
    {
        /// <summary>
        /// Whole seconds with no offset, so fractions and time zone are dropped: 14:05:07.9 becomes
        /// 14:05:07.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        public TagData()
        {
            Type = TagType.Text;
        }

        public TagData(DateTime dateTime)
        {
            Value = dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            Type = TagType.DateTime;
        }

        public TagData(double val)
        {
            Value = val.ToString(CultureInfo.InvariantCulture);
            // Numbers travel as Text, so GetValue returns the string, e.g. 1.5 comes back as
            // "1.5".
            Type = TagType.Text;
        }

        [DataMember]
        public TagType Type { get; set; }

        [DataMember]
        public string Value { get; set; }

        public object GetValue()
        {
            switch (Type)
            {
                case TagType.DateTime:
                    // Throws a FormatException if Value does not match DateTimeFormat exactly.
                    return DateTime.ParseExact(Value, DateTimeFormat, CultureInfo.InvariantCulture);
                default:
                    return Value;
            }
        }
    }
}
