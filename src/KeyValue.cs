/*
 * A plain mutable pair of a string key and a string value.
 */
namespace Tool.AutoUpdate
{
    internal class KeyValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
