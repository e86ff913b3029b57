/*
 * Button kinds; NotDefined is member 0, the default.
 */
namespace ETFXPEL
{
    public enum ButtonTypes
    {
        NotDefined,
        Previous,
        Next,
    }
}
