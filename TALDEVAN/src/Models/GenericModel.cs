/*
 * Groups two small shared types: a validity flag with a message, and a key/value pair whose value
 * falls back to its key.
 */
namespace TALDEVAN.Models
{
    public class GenericModel
    {
        public class ValidMessageResponse
        {
            public bool isValid { get; set; }
            public string Message { get; set; }
        }


        public class KeyValue
        {
            public string Key { get; set; }

            private string _value;
            public string Value
            {
                get
                {
                    // With no value set, Value and ToString return Key. With neither set, they
                    // return an empty string, never null.
                    return _value ?? Key ?? string.Empty;
                }
                set
                {
                    _value = value;
                }
            }

            public override string ToString()
            {
                return Value;
            }
        }

    }

}
