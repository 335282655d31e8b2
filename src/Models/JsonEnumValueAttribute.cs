/*
 * Declares an attribute that tags a single field, at most once, with one string value.
 */
namespace Evleria.Galrolix.TextureGenerator.Models
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class JsonEnumValueAttribute : Attribute
    {
        /// <summary>
        /// Fixed by the constructor, which stores its argument unchecked, null included.
        /// </summary>
        public string StringValue { get; }

        public JsonEnumValueAttribute(string stringValue)
        {
            StringValue = stringValue;
        }
    }
}
