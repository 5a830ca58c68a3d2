/*
 * Editor variant for piste or off-piste objects.
 */
namespace ObjectEditors
{
    public enum PisteObjectEditorType
    {
        Piste,
        OffPiste
    }
}
