/*
 * Three-way prompt setting ordered Disallow, OnlyIfAppPickerIsOpen, Allow; an unset value defaults
 * to Disallow (zero).
 */
namespace Dazzle.Model
{
    public enum CredUIMode
    {
        Disallow,
        OnlyIfAppPickerIsOpen,
        Allow
    }
}
