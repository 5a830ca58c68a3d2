/*
 * Kinds of editable data field: text, list, toggle or integer.
 */
namespace ObjectEditors.ObjectData
{
    public enum DataFieldType
    {
        Text,
        List,
        Toggle,
        Integer
    }
}
