/*
 * Declares six enum values, Code through Past, numbered from zero.
 */
namespace DiagramDesigner
{
    public enum AddedFrom
    {
        Code,
        Designer,
        Toolbox,
        Group,
        Loaded,
        Past
    }
}
