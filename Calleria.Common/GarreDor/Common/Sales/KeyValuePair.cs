namespace GarreDor.Common
{
    /// <summary>A named parameter of a stored procedure: the parameter name (with its @) and its value.</summary>
    public class KeyValuePair
    {
        public KeyValuePair(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public object Value { get; set; }
    }
}
