/*
 * Declares a single method that takes any value and returns a string.
 */
namespace KeyboardOverdrive.Controls
{
    public interface ICustomEditor
    {
        string EditScript(object value);
    }
}
